/*
 * Paints one frame from the engine's public state. It clears to the chosen background, strokes the
 * ellipse border plus a fainter inset hairline, then draws each ball as a shaded sphere. Border
 * colors depend on the background flag, while each ball's shading is built from its own color
 * through Darken and Lighten. Reading engine.Balls allocates a fresh snapshot each frame.
 */
using System;
using SkiaSharp;

namespace Bounce.Core;

/// <summary>Shared SkiaSharp drawing: metallic balls inside a thin ellipse border.</summary>
public static class BounceRenderer
{
    /// <param name="whiteBackground">White fill; otherwise true black.</param>
    public static void Draw(SKCanvas canvas, BounceEngine engine, bool whiteBackground)
    {
        canvas.Clear(whiteBackground ? SKColors.White : SKColors.Black);

        // Thin game border (ellipse).
        using var stroke = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Math.Clamp(MathF.Min(engine.RadiusX, engine.RadiusY) * 0.0075f, 1.6f, 4.2f),
        };
        // Border width is 0.75% of the shorter semi-axis, clamped to 1.6–4.2; for example, 277.2
        // gives about 2.08.
        stroke.Color = whiteBackground
            ? new SKColor(70, 74, 82, 220)
            : new SKColor(168, 176, 188, 210);

        // The border follows the outer ellipse, while ball centers are confined to one shrunk by
        // the radius, so ball edges meet this line.
        canvas.DrawOval(engine.CenterX, engine.CenterY, engine.RadiusX, engine.RadiusY, stroke);

        // Inner hairline for depth.
        using var inner = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = stroke.StrokeWidth * 0.45f,
        };
        inner.Color = whiteBackground
            ? new SKColor(160, 164, 172, 80)
            : new SKColor(255, 255, 255, 28);
        // The hairline sits 0.9 stroke widths inside the border.
        var inset = stroke.StrokeWidth * 0.9f;
        canvas.DrawOval(
            engine.CenterX,
            engine.CenterY,
            engine.RadiusX - inset,
            engine.RadiusY - inset,
            inner);

        // Balls are drawn in list order, so newer balls paint over older ones.
        foreach (var ball in engine.Balls)
            DrawMetalBall(canvas, in ball);
    }

    private static void DrawMetalBall(SKCanvas canvas, in BallState ball)
    {
        var r = Math.Max(0.75f, ball.Radius);
        var cx = ball.X;
        var cy = ball.Y;

        // Lighting origin slightly above-left of center.
        var lx = cx - r * 0.32f;
        var ly = cy - r * 0.36f;

        var baseC = new SKColor(ball.R, ball.G, ball.B);
        var dark = Darken(baseC, 0.38f);
        var mid = Darken(baseC, 0.82f);
        var hi = Lighten(baseC, 1.18f);

        // The gradient is centered on the light point with radius 1.35r, running from white
        // through the lighter, mid and dark tones. Clamp mode keeps the dark tone beyond the last
        // stop.
        using var shader = SKShader.CreateRadialGradient(
            new SKPoint(lx, ly),
            r * 1.35f,
            [
                SKColors.White,
                hi,
                mid,
                dark,
            ],
            [
                0.02f,
                0.18f,
                0.55f,
                1f,
            ],
            SKShaderTileMode.Clamp);
        using var fill = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill };

        fill.Shader = shader;
        canvas.DrawCircle(cx, cy, r, fill);

        // Crisp rim + tiny specular dot (still looks "metallic" at small sizes).
        using var rim = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Math.Max(0.4f, r * 0.08f),
            Color = Darken(baseC, 0.55f).WithAlpha(180),
        };
        // The rim sits at 96% of the radius, so its stroke stays inside the filled disc.
        canvas.DrawCircle(cx, cy, r * 0.96f, rim);

        using var spec = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
            Color = new SKColor(255, 255, 255, 210),
        };
        canvas.DrawCircle(lx, ly, Math.Max(0.45f, r * 0.22f), spec);
    }

    private static SKColor Darken(SKColor c, float factor)
    {
        // Clamping the factor to [0,1] means this can only darken, and each product fits in a
        // byte.
        factor = Math.Clamp(factor, 0f, 1f);
        return new SKColor(
            (byte)(c.Red * factor),
            (byte)(c.Green * factor),
            (byte)(c.Blue * factor),
            c.Alpha);
    }

    private static SKColor Lighten(SKColor c, float factor)
    {
        // Channels are clamped after scaling; for example, 230 × 1.18 = 271 becomes 255.
        return new SKColor(
            (byte)Math.Clamp((int)(c.Red * factor), 0, 255),
            (byte)Math.Clamp((int)(c.Green * factor), 0, 255),
            (byte)Math.Clamp((int)(c.Blue * factor), 0, 255),
            c.Alpha);
    }
}
