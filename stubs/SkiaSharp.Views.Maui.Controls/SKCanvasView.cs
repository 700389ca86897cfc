// Stand-in for SkiaSharp.Views.Maui.Controls.SKCanvasView (package SkiaSharp.Views.Maui.Controls):
// paints into a raster SKSurface of the view's size instead of a platform canvas.
using Microsoft.Maui.Controls;
using SkiaSharp.Views.Maui;

namespace SkiaSharp.Views.Maui.Controls;

public class SKCanvasView : View
{
    /// <summary>Set when a paint was asked for before the view had a size.</summary>
    private bool _pendingPaint;

    public SKCanvasView()
    {
        SizeChanged += (_, _) =>
        {
            if (_pendingPaint) InvalidateSurface();
        };
    }

    /// <summary>There is no display scaling here: one unit is one pixel either way.</summary>
    public bool IgnorePixelScaling { get; set; }

    public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

    public void InvalidateSurface()
    {
        int width = (int)Math.Round(Width), height = (int)Math.Round(Height);
        if (width <= 0 || height <= 0)
        {
            _pendingPaint = true;
            return;
        }
        _pendingPaint = false;

        var info = new SKImageInfo(width, height);
        using var surface = SKSurface.Create(info);
        PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
    }
}
