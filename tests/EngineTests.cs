/*
 * Tests BounceEngine with a fixed seed over a 400x300 viewport. Helpers build exact fields through
 * DebugSetBalls: a pair about to touch, and that pair inside a packed grid. The tests cover
 * restart placement, spawning on contact, staying inside the ellipse through a resize, and how a
 * jam behaves with and without auto-reset.
 */
using Bounce.Core;

namespace Bounce.Tests;

public class EngineTests
{
    /// <summary>An engine over a 400x300 view with big balls, so a packed field stays small.</summary>
    internal static BounceEngine NewEngine(bool autoReset = false)
    {
        var engine = new BounceEngine(seed: 7);
        engine.ApplySettings(new BounceSettings { InitialBallCount = 5, BallSize = 3, AutoReset = autoReset });
        engine.SetViewport(400, 300);
        return engine;
    }

    /// <summary>Two balls at the centre closing on each other, 0.2 radii apart.</summary>
    internal static List<BallState> ApproachingPair(BounceEngine engine)
    {
        float r = engine.BallRadius;
        return
        [
            new(engine.CenterX, engine.CenterY, 200, 0, r, 255, 0, 0),
            new(engine.CenterX + r * 2.2f, engine.CenterY, -200, 0, r, 0, 0, 255),
        ];
    }

    /// <summary>
    /// The approaching pair inside a grid of resting balls that covers more of the ellipse than
    /// the engine's packing limit.
    /// </summary>
    internal static BallState[] PackedField(BounceEngine engine)
    {
        var balls = ApproachingPair(engine);
        // A step of 2.2r leaves the same 0.2r gap between grid neighbours; irx and iry shrink the
        // ellipse by one radius to where a ball's centre may lie.
        float r = engine.BallRadius, step = r * 2.2f;
        float irx = engine.RadiusX - r, iry = engine.RadiusY - r;
        // The bounds are symmetric: if iry / step is 3.4, j runs from -3 to 3.
        for (int j = -(int)(iry / step); j <= iry / step; j++)
            for (int i = -(int)(irx / step); i <= irx / step; i++)
            {
                float dx = i * step, dy = j * step;
                // Cells (0,0) and (1,0) hold the pair, since the second ball sits exactly one step
                // right of centre.
                if (j == 0 && i is 0 or 1) continue;
                // The 0.95 limit keeps every grid ball a margin inside the inner ellipse.
                if ((dx * dx) / (irx * irx) + (dy * dy) / (iry * iry) < 0.95f)
                    balls.Add(new(engine.CenterX + dx, engine.CenterY + dy, 0, 0, r, 128, 128, 128));
            }
        return balls.ToArray();
    }

    private static void AssertInsideEllipse(BounceEngine engine) =>
        Assert.All(engine.Balls, b =>
        {
            // Normalising by each radius turns the ellipse into the unit circle, so a centre on or
            // beyond the rim fails.
            float dx = (b.X - engine.CenterX) / engine.RadiusX, dy = (b.Y - engine.CenterY) / engine.RadiusY;
            Assert.True(dx * dx + dy * dy < 1f);
        });

    [Fact]
    public void Restart_places_the_initial_balls_inside_the_ellipse()
    {
        var engine = NewEngine();
        engine.Restart();

        Assert.Equal(5, engine.BallCount);
        AssertInsideEllipse(engine);
    }

    [Fact]
    public void An_approaching_pair_spawns_a_third_ball()
    {
        var engine = NewEngine();
        engine.DebugSetBalls(ApproachingPair(engine).ToArray());

        engine.Update(0.016f);

        Assert.Equal(3, engine.BallCount);
    }

    [Fact]
    public void Balls_stay_inside_the_rim_and_a_resize_refits_the_ellipse()
    {
        var engine = NewEngine();
        engine.Restart();
        for (int i = 0; i < 200; i++)
            engine.Update(0.05f);
        // The view turns tall, so the centre moves to (100, 200) and the ellipse must stand
        // upright with every ball refitted inside it.
        engine.SetViewport(200, 400);

        Assert.Equal((100f, 200f), (engine.CenterX, engine.CenterY));
        Assert.True(engine.RadiusY > engine.RadiusX);
        AssertInsideEllipse(engine);
    }

    [Fact]
    public void A_packed_field_jams_and_stays_frozen_without_auto_reset()
    {
        var engine = NewEngine();
        engine.DebugSetBalls(PackedField(engine));

        engine.Update(0.016f);
        var frozen = engine.Balls;
        // The second Update must leave every ball exactly as it was after the first.
        engine.Update(0.016f);

        Assert.True(engine.IsJammed);
        Assert.Equal(frozen, engine.Balls);
    }

    [Fact]
    public void A_packed_field_restarts_with_auto_reset()
    {
        var engine = NewEngine(autoReset: true);
        engine.DebugSetBalls(PackedField(engine));

        engine.Update(0.016f);

        Assert.False(engine.IsJammed);
        // With auto-reset the jam restarts inside the same Update, back to the five initial balls.
        Assert.Equal(5, engine.BallCount);
    }
}
