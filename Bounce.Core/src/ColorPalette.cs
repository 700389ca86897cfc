/*
 * Turns an integer index into an RGB byte triple. The hue advances about 0.382 per index and wraps
 * at 1, while saturation and value cycle with the index before the HSV-to-byte conversion.
 */
namespace Bounce.Core;

/// <summary>Shared rainbow ramp.</summary>
internal static class ColorPalette
{
    public static void ColorAt(int index, out byte r, out byte g, out byte b)
    {
        // ~golden-ratio hue stepping for distinguishable rainbows.
        float h = (0.07f + index * 0.381966f) % 1f;
        // Saturation cycles through four levels from 0.62 to 0.83, and value through three from
        // 0.82 to 0.94.
        float s = 0.62f + (index % 4) * 0.07f;
        float v = 0.82f + (index % 3) * 0.06f;
        HsvToRgb(h, Math.Clamp(s, 0.45f, 0.92f), Math.Clamp(v, 0.72f, 0.98f), out r, out g, out b);
    }

    private static void HsvToRgb(float h, float s, float v, out byte r, out byte g, out byte b)
    {
        float c = v * s;
        float x = c * (1f - MathF.Abs((h * 6f % 2f) - 1f));
        float m = v - c;
        float r1, g1, b1;
        // Picks the hue sextant, 0 to 5, since h stays below 1.
        switch ((int)MathF.Floor(h * 6f))
        {
            case 0: r1 = c; g1 = x; b1 = 0; break;
            case 1: r1 = x; g1 = c; b1 = 0; break;
            case 2: r1 = 0; g1 = c; b1 = x; break;
            case 3: r1 = 0; g1 = x; b1 = c; break;
            case 4: r1 = x; g1 = 0; b1 = c; break;
            default: r1 = c; g1 = 0; b1 = x; break;
        }
        r = ToByte(r1 + m);
        g = ToByte(g1 + m);
        b = ToByte(b1 + m);
    }

    /// <summary>
    /// Rounds to the nearest step and clamps to 0–255.
    /// </summary>
    private static byte ToByte(float v) => (byte)Math.Clamp((int)MathF.Round(v * 255f), 0, 255);
}
