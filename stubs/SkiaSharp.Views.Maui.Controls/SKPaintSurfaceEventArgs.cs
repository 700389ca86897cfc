// Stand-in for SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs (package SkiaSharp.Views.Maui.Controls).
namespace SkiaSharp.Views.Maui;

/// <summary>
/// Carries the raster surface and its size from SKCanvasView to each PaintSurface handler.
/// </summary>
public class SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) : EventArgs
{
    public SKSurface Surface { get; } = surface;
    public SKImageInfo Info { get; } = info;
}
