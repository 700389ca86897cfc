/*
 * Holds the guide's title and body as compile-time string constants, so any code that reads them
 * gets the text baked in.
 */
namespace Bounce;

/// <summary>In-app user guide text (shown from Settings).</summary>
public static class UserGuide
{
    public const string Title = "Bounce";

    /// <summary>
    /// The closing quotes sit at column zero, so this raw literal strips no indentation and keeps
    /// the blank lines as paragraph breaks.
    /// </summary>
    public const string Body = """
Metal balls ricochet inside an ellipse until they fill it.

Each wall hit launches a ball across the interior at a fairly steady speed. When two balls collide they bounce apart, a new color is born after they separate, and all three leave in different directions.

Open Settings for initial ball count, speed, ball size, black or white background, and auto-reset. If auto-reset is off, a Restart button appears when there is no room left to travel.

The Windows screensaver uses the same physics. Configure it from the Screen Saver settings dialog.
""";
}
