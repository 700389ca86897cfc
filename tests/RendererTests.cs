/*
 * Draws one still ball at the centre on each background and reads the pixels back: the corner at
 * (2,2) must be plain background, while the ball's centre and the ellipse's right edge on row 150
 * must differ from it.
 */
using Bounce.Core;
using SkiaSharp;

namespace Bounce.Tests;

public class RendererTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Draws_the_background_and_a_shaded_ball(bool white)
    {
        var engine = EngineTests.NewEngine();
        engine.DebugSetBalls(new BallState(200, 150, 0, 0, engine.BallRadius, 200, 40, 40));
        using var surface = SKSurface.Create(new SKImageInfo(400, 300));

        BounceRenderer.Draw(surface.Canvas, engine, white);

        using var pixels = surface.Snapshot().PeekPixels();
        var background = white ? SKColors.White : SKColors.Black;
        Assert.Equal(background, pixels.GetPixelColor(2, 2));
        Assert.NotEqual(background, pixels.GetPixelColor(200, 150));
        // CenterX plus RadiusX is 400 here, which lands just past the right edge.
        Assert.NotEqual(background, pixels.GetPixelColor((int)(engine.CenterX + engine.RadiusX), 150));
    }
}
