/*
 * Draws the engine's current frame inside a WPF element. On each render pass it wraps a reusable
 * WriteableBitmap's back buffer in a Skia surface, lets BounceRenderer paint into it, and hands
 * the bitmap to WPF. The host sets Engine and WhiteBackground, then calls InvalidateVisual to
 * trigger OnRender. Until an engine is set and the element is at least 2×2 pixels, only a solid
 * background fill is drawn.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bounce.Core;
using SkiaSharp;

namespace Bounce.Screensaver;

/// <summary>
/// A WPF element that renders the engine through a WriteableBitmap-backed Skia surface -
/// the standard way to host Skia inside WPF.
/// </summary>
internal sealed class BounceSurface : FrameworkElement
{
    private WriteableBitmap? _bitmap;
    private int _pixelW, _pixelH;

    public BounceEngine? Engine { get; set; }
    public bool WhiteBackground { get; set; }

    protected override void OnRender(DrawingContext dc)
    {
        // Sizes are rounded up and floored at 1, so a 100.4-wide element gets a 101-pixel-wide
        // bitmap.
        int w = Math.Max(1, (int)Math.Ceiling(ActualWidth));
        int h = Math.Max(1, (int)Math.Ceiling(ActualHeight));
        if (w < 2 || h < 2 || Engine is null)
        {
            dc.DrawRectangle(WhiteBackground ? Brushes.White : Brushes.Black, null,
                new Rect(0, 0, ActualWidth, ActualHeight));
            return;
        }
        EnsureBitmap(w, h);

        var bitmap = _bitmap!;
        // Lock keeps the back buffer fixed while Skia writes into it, and the finally block runs
        // Unlock even if drawing throws.
        bitmap.Lock();
        try
        {
            // Bgra8888 premultiplied matches the Bgra32 format the bitmap is created with, so Skia
            // writes bytes in the layout WPF reads.
            var info = new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var surface = SKSurface.Create(info, bitmap.BackBuffer, bitmap.BackBufferStride);
            BounceRenderer.Draw(surface.Canvas, Engine, WhiteBackground);
            bitmap.AddDirtyRect(new Int32Rect(0, 0, w, h));
        }
        finally
        {
            bitmap.Unlock();
        }
        dc.DrawImage(bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
    }

    private void EnsureBitmap(int w, int h)
    {
        // The bitmap is reused while the pixel size is unchanged, and any resize allocates a fresh
        // one.
        if (_bitmap is not null && _pixelW == w && _pixelH == h) return;
        _pixelW = w; _pixelH = h;
        _bitmap = new WriteableBitmap(w, h, 96, 96, PixelFormats.Bgra32, null);
    }
}
