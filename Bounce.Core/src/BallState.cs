namespace Bounce.Core;

/// <summary>Snapshot of one ball for rendering (world units inside an axis-aligned ellipse).</summary>
public readonly record struct BallState(float X, float Y, float Vx, float Vy, float Radius, byte R, byte G, byte B);
