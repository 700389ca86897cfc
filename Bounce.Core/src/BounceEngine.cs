/*
 * Simulates equal-sized balls bouncing inside an ellipse fitted to the viewport, and adds a ball
 * whenever two balls meet while closing on each other. Update splits each frame into substeps.
 * Each Step damps and moves every ball, bounces it off the wall at a new random speed, then
 * resolves pairwise contacts; an approaching pair spawns a third ball, and all three are
 * scattered. Ball radius and launch speed come from the ellipse size and the settings, so
 * ApplySettings and SetViewport both rescale them before Restart seeds the scene. When the
 * estimated packing crosses its threshold, or no free spawn spot exists, the engine either
 * restarts itself (AutoReset) or sets the jammed flag, which halts Update until Restart.
 */
using System;
using System.Collections.Generic;

namespace Bounce.Core;

/// <summary>
/// Circles inside an ellipse. Each approaching ball-ball collision spawns one new ball near the contact point.
/// </summary>
public sealed class BounceEngine
{
    /// <summary>Seconds a ball must wait after a spawn collision before it can spawn again.</summary>
    public const float CollisionSpawnCooldown = 0.32f;

    /// <summary>
    /// Balls in creation order. Spawned balls are appended, so indices held by the collision loop
    /// stay valid until a Restart clears the list.
    /// </summary>
    private readonly List<Ball> _balls = new(64);
    /// <summary>
    /// One seeded generator feeds every placement, angle, speed and palette choice, so the same
    /// seed and call sequence replay the same scene.
    /// </summary>
    private readonly Random _rng;
    private BounceSettings _settings = new();

    private float _width = 800f;
    private float _height = 600f;

    // Ellipse in world space: (x-cx)^2/rx^2 + (y-cy)^2/ry^2 <= 1
    private float _cx = 400f;
    private float _cy = 300f;
    private float _rx = 380f;
    private float _ry = 280f;

    /// <summary>
    /// Derived by RecomputeScale; these defaults hold only until ApplySettings, SetViewport or
    /// Restart runs.
    /// </summary>
    private float _radius = 6f;
    private float _launchSpeed = 200f;
    /// <summary>
    /// Next palette index handed out by NewBall. Restart starts it at a random value below 4096, so
    /// color order differs between rounds.
    /// </summary>
    private int _nextColorIndex;
    /// <summary>
    /// Set by Jam when AutoReset is off. Update does nothing while it is true; Restart and
    /// DebugSetBalls clear it.
    /// </summary>
    private bool _jammed;

    public BounceEngine(int seed = 1)
    {
        _rng = new Random(seed);
    }

    public int BallCount => _balls.Count;
    public bool IsJammed => _jammed;

    public float CenterX => _cx;
    public float CenterY => _cy;
    public float RadiusX => _rx;
    public float RadiusY => _ry;
    public float BallRadius => _radius;
    public float LaunchSpeed => _launchSpeed;
    public float ViewportWidth => _width;
    public float ViewportHeight => _height;

    public IReadOnlyList<BallState> Balls
    {
        get
        {
            // Builds a new array on every read, so callers get a snapshot that later updates do
            // not change, and each entry carries the shared current radius.
            var s = new BallState[_balls.Count];
            for (var i = 0; i < _balls.Count; i++)
                s[i] = _balls[i].ToState(_radius);
            return s;
        }
    }

    public void ApplySettings(BounceSettings settings)
    {
        // Stores a clamped copy, so later edits to the caller's object have no effect. Existing
        // balls keep their velocities until a wall bounce or scatter draws a speed from the new
        // launch speed. InitialBallCount matters only at the next Restart.
        _settings = settings.Clone();
        _settings.Clamp();
        RecomputeScale();
    }

    public void SetViewport(float width, float height)
    {
        // Sizes below 32 are raised to 32, so the ellipse never collapses.
        _width = Math.Max(32f, width);
        _height = Math.Max(32f, height);

        _cx = _width * 0.5f;
        _cy = _height * 0.5f;

        // Padding is 3.8% of the shorter side. For example, 800x600 gives pad 22.8, so rx = 377.2
        // and ry = 277.2.
        var pad = 0.038f * MathF.Min(_width, _height);
        _rx = Math.Max(8f, _width * 0.5f - pad);
        _ry = Math.Max(8f, _height * 0.5f - pad);

        RecomputeScale();
        // Existing balls are pulled back inside the resized ellipse but keep their velocities.
        foreach (var b in _balls)
            ConstrainToEllipse(b);
    }

    public void Restart()
    {
        _jammed = false;
        _balls.Clear();
        _nextColorIndex = _rng.Next(0, 4096);
        RecomputeScale();

        // Random placement gets 80 tries per requested ball and rejects spots closer than 2.15
        // radii to a placed ball, so a crowded ellipse may end up with fewer balls than requested.
        var target = _settings.InitialBallCount;
        var tries = 0;
        while (_balls.Count < target && tries < target * 80)
        {
            tries++;
            if (!TryRandomInterior(out var x, out var y))
                continue;

            if (OverlapsExisting(x, y, _radius * 2.15f))
                continue;

            var a = NextAngle();
            // Initial speeds range from 92% to 112% of the launch speed.
            var s = _launchSpeed * (0.92f + _rng.NextSingle() * 0.20f);
            _balls.Add(NewBall(x, y, MathF.Cos(a) * s, MathF.Sin(a) * s));
        }

        // Guarantees at least one ball, placed at the center, even if every random attempt failed.
        if (_balls.Count == 0)
            PlaceFallbackBall();
    }

    public void Update(float dt)
    {
        if (_jammed || _balls.Count == 0)
            return;
        if (dt <= 0f)
            return;
        // Caps a frame at 50 ms so a long pause cannot throw balls far past the wall or each
        // other.
        if (dt > 0.05f)
            dt = 0.05f;

        var maxSpeed = 0f;
        foreach (var b in _balls)
        {
            var v = MathF.Sqrt(b.Vx * b.Vx + b.Vy * b.Vy);
            if (v > maxSpeed)
                maxSpeed = v;
        }

        // Substeps keep the fastest ball moving at most 0.4 radius (at least 0.6 units) per step.
        // For example, speed 600, dt 0.016 and radius 6 give 9.6 / 2.4 = 4 substeps, with at most
        // 16.
        var maxStep = Math.Max(_radius * 0.4f, 0.6f);
        var substeps = Math.Clamp((int)MathF.Ceiling(maxSpeed * dt / maxStep), 1, 16);
        var h = dt / substeps;

        // Stops early if a spawn jams the scene partway through the frame.
        for (var i = 0; i < substeps && !_jammed; i++)
            Step(h);
    }

    /// <summary>Test helper: place balls without resetting the engine RNG sequence.</summary>
    public void DebugSetBalls(params BallState[] balls)
    {
        _jammed = false;
        _balls.Clear();
        _nextColorIndex = 0;
        foreach (var b in balls)
        {
            // The Radius in each state is not stored; every ball uses the engine's current radius.
            // Spawn locks start at zero.
            _balls.Add(new Ball
            {
                X = b.X,
                Y = b.Y,
                Vx = b.Vx,
                Vy = b.Vy,
                R = b.R,
                G = b.G,
                B = b.B,
                ColorIndex = _nextColorIndex++,
            });
        }
    }

    /// <summary>Test helper: overwrite pose/velocity of one ball (index in creation order).</summary>
    public void DebugSetBallKinematics(int index, float x, float y, float vx, float vy)
    {
        // Index follows list order, and an out-of-range index throws from the list indexer.
        var b = _balls[index];
        b.X = x;
        b.Y = y;
        b.Vx = vx;
        b.Vy = vy;
    }

    private void Step(float dt)
    {
        // Exponential damping whose rate grows with Speed. At Speed 1, a ball in free flight loses
        // about 7.7% of its speed per second.
        var damping = MathF.Exp(-0.08f * _settings.Speed * dt);

        foreach (var b in _balls)
        {
            // The spawn cooldown counts down once per substep and stops at zero.
            b.SpawnLock = Math.Max(0f, b.SpawnLock - dt);

            b.Vx *= damping;
            b.Vy *= damping;
            b.X += b.Vx * dt;
            b.Y += b.Vy * dt;
            ResolveWall(b);
        }

        // Contacts are handled only after every ball has moved and hit the wall.
        ResolveBallCollisions();
    }

    private void ResolveWall(Ball ball)
    {
        // Measured against the inner ellipse, so a value of 1 means the ball's edge touches the
        // drawn rim.
        var dist = EllipseValue(ball.X, ball.Y);
        if (dist < 1f)
            return;

        // Project inside boundary
        var scale = 1f / MathF.Sqrt(dist);
        ball.X = _cx + (ball.X - _cx) * scale * 0.999f;
        ball.Y = _cy + (ball.Y - _cy) * scale * 0.999f;

        // Outward normal of the inner boundary.
        GetInnerEllipseAxes(out var irx, out var iry);
        // The gradient of the ellipse equation gives the outward normal. At the exact center it is
        // zero, so the x axis is used instead.
        var gx = (ball.X - _cx) / (irx * irx);
        var gy = (ball.Y - _cy) / (iry * iry);
        var len = MathF.Sqrt(gx * gx + gy * gy);
        float nx;
        float ny;
        if (len < 1e-8f)
        {
            nx = 1f;
            ny = 0f;
        }
        else
        {
            nx = gx / len;
            ny = gy / len;
        }

        // Physical reflection first (keeps momentum intuitive near the rim).
        var vn = ball.Vx * nx + ball.Vy * ny;
        ball.Vx -= 2f * vn * nx;
        ball.Vy -= 2f * vn * ny;

        // Mirroring flips the sign of vn, so a ball that was already heading inward would now head
        // outward; this second flip makes the velocity always end up inbound.
        vn = ball.Vx * nx + ball.Vy * ny;
        if (vn > 0f)
        {
            ball.Vx -= 2f * vn * nx;
            ball.Vy -= 2f * vn * ny;
        }

        // Jitter the heading a little and pick a new speed near the launch speed.
        var inward = MathF.Atan2(ball.Vy, ball.Vx);
        inward += (_rng.NextSingle() - 0.5f) * 0.28f;

        var speedMul = 0.84f + _rng.NextSingle() * 0.44f;
        var speed = _launchSpeed * speedMul;
        ball.Vx = MathF.Cos(inward) * speed;
        ball.Vy = MathF.Sin(inward) * speed;

        // Jitter can turn a grazing heading outward; this flips it back inward.
        vn = ball.Vx * nx + ball.Vy * ny;
        if (vn > 0f)
        {
            ball.Vx -= 2f * vn * nx;
            ball.Vy -= 2f * vn * ny;
        }
    }

    private void ResolveBallCollisions()
    {
        var contact = _radius * 2f;
        var contactSq = contact * contact;

        for (var i = 0; i < _balls.Count; i++)
        {
            var a = _balls[i];
            for (var j = i + 1; j < _balls.Count; j++)
            {
                var c = _balls[j];
                var dx = c.X - a.X;
                var dy = c.Y - a.Y;
                var distSq = dx * dx + dy * dy;
                // Skips pairs farther apart than one diameter, and skips coincident centers, which
                // have no defined normal.
                if (distSq > contactSq || distSq < 1e-12f)
                    continue;

                var dist = MathF.Sqrt(distSq);
                var nx = dx / dist;
                var ny = dy / dist;

                var rvx = a.Vx - c.Vx;
                var rvy = a.Vy - c.Vy;
                // Positive when a and c are closing along the normal from a to c.
                var approach = rvx * nx + rvy * ny;
                // Requires a closing speed above 0.5 units/s, so pairs that are only resting or
                // touching separate without spawning.
                var spawn = approach > 0.5f;

                // Swaps the normal velocity components, which is an elastic collision between
                // equal masses; the tangential parts are unchanged.
                if (approach > 0f)
                {
                    a.Vx -= approach * nx;
                    a.Vy -= approach * ny;
                    c.Vx += approach * nx;
                    c.Vy += approach * ny;
                }

                // Pushes the pair apart until they are 0.15 units beyond contact, moving each by
                // half.
                var overlap = contact - dist + 0.15f;
                a.X -= nx * overlap * 0.5f;
                a.Y -= ny * overlap * 0.5f;
                c.X += nx * overlap * 0.5f;
                c.Y += ny * overlap * 0.5f;

                // The push may move a ball past the wall, so each is clamped back inside.
                ConstrainToEllipse(a);
                ConstrainToEllipse(c);

                // Only a real *contact* collision respawns (approaching balls), and each
                // participant has a refractory period after spawning.
                if (spawn && !_jammed && a.SpawnLock <= 0f && c.SpawnLock <= 0f)
                {
                    // The newborn is appended to the list, and the loops re-read Count, so it is
                    // tested against the others later in this same pass.
                    SpawnFromCollision(a, c, nx, ny);
                    // An auto-restart has replaced every ball, so the old pair must not touch the
                    // new ones.
                    if (i >= _balls.Count || _balls[i] != a)
                        return;
                }
            }
        }
    }

    private void SpawnFromCollision(Ball a, Ball b, float nx, float ny)
    {
        // Checked before placing a ball, so a full scene jams instead of getting more crowded.
        if (IsPacked())
        {
            Jam();
            return;
        }

        // The search for a spawn spot starts at the midpoint of the pair.
        var cx = (a.X + b.X) * 0.5f;
        var cy = (a.Y + b.Y) * 0.5f;
        if (!TryFindSpawnPoint(cx, cy, nx, ny, out var sx, out var sy))
        {
            Jam();
            return;
        }

        var spawned = NewBall(sx, sy, 0f, 0f);
        _balls.Add(spawned);

        // All three balls are locked for 0.32 s, so the freshly scattered trio cannot immediately
        // multiply off each other.
        a.SpawnLock = CollisionSpawnCooldown;
        b.SpawnLock = CollisionSpawnCooldown;
        spawned.SpawnLock = CollisionSpawnCooldown;

        // The two parents go in opposite directions; the newborn goes sideways.
        ScatterThree(a, b, spawned, nx, ny);

        // If the scene is now densely packed, jam (freeze or auto-restart).
        if (IsPacked())
            Jam();
    }

    private void ScatterThree(Ball a, Ball b, Ball c, float nx, float ny)
    {
        // For normal (1,0), a leaves at angle π, b at 0, and the newborn at π/2 along the tangent
        // (-ny, nx).
        LaunchAlong(a, MathF.Atan2(-ny, -nx)); // push a away from b
        LaunchAlong(b, MathF.Atan2(ny, nx));  // opposite of a
        LaunchAlong(c, MathF.Atan2(nx, -ny)); // perpendicular
    }

    private void LaunchAlong(Ball ball, float angle)
    {
        // Adds ±0.11 rad of jitter and picks a speed from 90% to 118% of the launch speed.
        angle += (_rng.NextSingle() - 0.5f) * 0.22f;
        var speed = _launchSpeed * (0.90f + _rng.NextSingle() * 0.28f);
        ball.Vx = MathF.Cos(angle) * speed;
        ball.Vy = MathF.Sin(angle) * speed;
    }

    private bool TryFindSpawnPoint(float mx, float my, float nx, float ny, out float x, out float y)
    {
        // Tangent (perpendicular to the contact normal).
        var tx = -ny;
        var ty = nx;

        // Tries the tangent first, then the normal, then the four diagonals, each normalized and
        // placed 2.35 radii from the midpoint.
        Span<(float dx, float dy)> offsets =
        [
            (tx, ty), (-tx, -ty), (nx, ny), (-nx, -ny),
            (tx + nx, ty + ny), (-tx + nx, -ty + ny),
            (tx - nx, ty - ny), (-tx - nx, -ty - ny),
        ];

        var step = _radius * 2.35f;
        foreach (var (dx, dy) in offsets)
        {
            var len = MathF.Sqrt(dx * dx + dy * dy);
            if (len < 1e-5f)
                continue;
            x = mx + dx / len * step;
            y = my + dy / len * step;
            // A spot is accepted only if it is well inside (value below 0.92) and at least 2.05
            // radii from every ball, the parents included.
            if (EllipseValue(x, y) >= 0.92f)
                continue;
            if (OverlapsExisting(x, y, _radius * 2.05f))
                continue;
            return true;
        }

        // Fallback: random interior spot.
        for (var attempt = 0; attempt < 28; attempt++)
        {
            if (TryRandomInterior(out x, out y) && !OverlapsExisting(x, y, _radius * 2.05f))
                return true;
        }

        // Failure leads the caller to jam the scene.
        x = 0f;
        y = 0f;
        return false;
    }

    /// <summary>Rough 2D packing estimate: sum(πr²) vs inner ellipse area.</summary>
    private bool IsPacked()
    {
        // The ratio omits π on both sides, so it equals the true area fraction. At 800x600 with
        // BallSize 1 (r ≈ 4.30, inner axes ≈ 372.9 by 272.9), packing is reached at about 2,980
        // balls.
        GetInnerEllipseAxes(out var irx, out var iry);
        var innerArea = irx * iry;
        var ballsArea = _balls.Count * _radius * _radius;
        // The floor of 1 guards against division by zero.
        return ballsArea / MathF.Max(1f, innerArea) >= 0.54f;
    }

    private void Jam()
    {
        // Restart replaces the list in the middle of a collision pass; ResolveBallCollisions
        // notices this and stops.
        if (_settings.AutoReset)
        {
            Restart();
            return;
        }

        // Freeze the full scene until Restart is called.
        _jammed = true;
    }

    private Ball NewBall(float x, float y, float vx, float vy)
    {
        // Each ball takes the palette color at the current index, then the index advances, so
        // consecutive balls get consecutive colors.
        ColorPalette.ColorAt(_nextColorIndex, out var r, out var g, out var b);
        var ball = new Ball
        {
            X = x,
            Y = y,
            Vx = vx,
            Vy = vy,
            R = r,
            G = g,
            B = b,
            ColorIndex = _nextColorIndex,
        };
        _nextColorIndex++;
        return ball;
    }

    private void PlaceFallbackBall()
    {
        var a = NextAngle();
        _balls.Add(NewBall(_cx, _cy, MathF.Cos(a) * _launchSpeed, MathF.Sin(a) * _launchSpeed));
    }

    private bool TryRandomInterior(out float x, out float y)
    {
        GetInnerEllipseAxes(out var irx, out var iry);
        var angle = NextAngle();
        // sqrt for roughly uniform area distribution near center
        var rr = MathF.Sqrt(_rng.NextSingle()) * 0.82f;
        x = _cx + MathF.Cos(angle) * irx * rr;
        y = _cy + MathF.Sin(angle) * iry * rr;
        return EllipseValue(x, y) < 0.90f;
    }

    private bool OverlapsExisting(float x, float y, float minDist)
    {
        // Compares squared distances to avoid a square root; a spot exactly at minDist does not
        // count as overlapping.
        var min = minDist * minDist;
        for (var i = 0; i < _balls.Count; i++)
        {
            var dx = _balls[i].X - x;
            var dy = _balls[i].Y - y;
            if (dx * dx + dy * dy < min)
                return true;
        }

        return false;
    }

    private void ConstrainToEllipse(Ball ball)
    {
        // Unlike ResolveWall, this changes only the position, leaves the velocity alone, and acts
        // only above 0.995.
        var dist = EllipseValue(ball.X, ball.Y);
        if (dist <= 0.995f)
            return;

        var scale = 1f / MathF.Sqrt(Math.Max(dist, 1e-8f));
        ball.X = _cx + (ball.X - _cx) * scale * 0.995f;
        ball.Y = _cy + (ball.Y - _cy) * scale * 0.995f;
    }

    /// <summary>
    /// Squared normalized distance: below 1 inside, 1 on, above 1 outside the region ball centers
    /// may occupy.
    /// </summary>
    private float EllipseValue(float x, float y)
    {
        GetInnerEllipseAxes(out var irx, out var iry);
        var dx = (x - _cx) / irx;
        var dy = (y - _cy) / iry;
        return dx * dx + dy * dy;
    }

    private void GetInnerEllipseAxes(out float irx, out float iry)
    {
        // Shrinking each semi-axis by the radius keeps whole balls inside the drawn ellipse; each
        // axis is floored at 4.
        irx = Math.Max(4f, _rx - _radius);
        iry = Math.Max(4f, _ry - _radius);
    }

    private void RecomputeScale()
    {
        // Radius is 1.55% of the shorter semi-axis times BallSize, clamped to between 1.2 and 8.5%
        // of that axis. Launch speed is 2.05 semi-axes per second times Speed. For example, 277.2
        // gives r ≈ 4.30 and about 568 units/s.
        var minDim = MathF.Min(_rx, _ry);
        _radius = minDim * 0.0155f * _settings.BallSize;
        _radius = Math.Clamp(_radius, 1.2f, minDim * 0.085f);
        _launchSpeed = minDim * 2.05f * _settings.Speed;
    }

    private float NextAngle() => _rng.NextSingle() * MathF.PI * 2f;

    /// <summary>
    /// A reference type, so the wall and collision helpers change list entries in place.
    /// </summary>
    private sealed class Ball
    {
        public float X;
        public float Y;
        public float Vx;
        public float Vy;
        public byte R;
        public byte G;
        public byte B;
        public int ColorIndex;
        /// <summary>
        /// Seconds left before this ball may take part in spawning again.
        /// </summary>
        public float SpawnLock;

        public BallState ToState(float radius) => new(X, Y, Vx, Vy, radius, R, G, B);
    }
}
