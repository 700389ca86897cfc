/*
 * Holds the user-tunable options, clamps them to the declared ranges, and stores them as key=value
 * lines in a text file. Load starts from defaults, applies recognized keys, skips comments,
 * unknown keys and unparsable values, then clamps. Save clamps this instance and rewrites the
 * whole file. BounceEngine works on a clamped clone, so edits here take effect only after
 * ApplySettings.
 */
using System;
using System.Globalization;
using System.IO;

namespace Bounce.Core;

/// <summary>Configuration for the Bounce game core.</summary>
public sealed class BounceSettings
{
    public const string FileName = "settings.txt";

    public const int MinInitialBalls = 1;
    /// <summary>Maximum balls at launch.</summary>
    public const int MaxInitialBalls = 24;

    public const float MinSpeed = 0.35f;
    public const float MaxSpeed = 2.5f;

    public const float MinBallSize = 0.45f;
    public const float MaxBallSize = 3.0f;

    public int InitialBallCount { get; set; } = 2;
    public float Speed { get; set; } = 1f;
    public float BallSize { get; set; } = 1f;

    /// <summary>When true, the game restarts automatically once the ellipse is full.</summary>
    public bool AutoReset { get; set; }

    /// <summary>White background; otherwise black background.</summary>
    public bool WhiteBackground { get; set; }

    /// <summary>
    /// Builds a folder path under the per-user local application data folder.
    /// </summary>
    public static string DefaultDirectory() =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "telreVex",
            "Bounce");

    public void Clamp()
    {
        // Changes this instance in place; for example, Speed 5 becomes 2.5 and InitialBallCount 0
        // becomes 1.
        InitialBallCount = Math.Clamp(InitialBallCount, MinInitialBalls, MaxInitialBalls);
        Speed = Math.Clamp(Speed, MinSpeed, MaxSpeed);
        BallSize = Math.Clamp(BallSize, MinBallSize, MaxBallSize);
    }

    /// <summary>
    /// A field-by-field copy, so the engine's copy is independent of later edits.
    /// </summary>
    public BounceSettings Clone() =>
        new()
        {
            InitialBallCount = InitialBallCount,
            Speed = Speed,
            BallSize = BallSize,
            AutoReset = AutoReset,
            WhiteBackground = WhiteBackground,
        };

    public static BounceSettings Load(string directory)
    {
        var settings = new BounceSettings();
        // A blank directory or a missing file yields the defaults.
        if (string.IsNullOrWhiteSpace(directory))
            return settings;

        var path = Path.Combine(directory, FileName);
        if (!File.Exists(path))
            return settings;

        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            // Lines starting with '#' or ';' are comments.
            if (line.Length == 0 || line.StartsWith('#') || line.StartsWith(';'))
                continue;

            var eq = line.IndexOf('=');
            // Skips lines with no '=' or with an empty key.
            if (eq <= 0)
                continue;

            // Keys are case-insensitive and several aliases are accepted; if a key repeats, the
            // later line wins.
            var key = line[..eq].Trim().ToLowerInvariant();
            var value = line[(eq + 1)..].Trim();

            switch (key)
            {
                case "initial":
                case "initialballs":
                case "initialballcount":
                    if (int.TryParse(value, out var initial))
                        settings.InitialBallCount = initial;
                    break;

                case "speed":
                    // Floats are parsed with the invariant culture, so '.' is always the decimal
                    // separator.
                    if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var speed))
                        settings.Speed = speed;
                    break;

                case "ballsize":
                case "size":
                    if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var size))
                        settings.BallSize = size;
                    break;

                case "autoreset":
                    // Unrecognized boolean text keeps the current value.
                    settings.AutoReset = ParseBool(value, settings.AutoReset);
                    break;

                case "whitebg":
                case "whitebackground":
                    settings.WhiteBackground = ParseBool(value, settings.WhiteBackground);
                    break;
            }
        }

        settings.Clamp();
        return settings;
    }

    public void Save(string directory)
    {
        // Clamps before writing, so out-of-range values on this object are changed as a side
        // effect.
        Clamp();
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, FileName);
        var inv = CultureInfo.InvariantCulture;
        // Writes floats with up to three decimals and booleans as 1/0, using keys that Load
        // accepts.
        File.WriteAllText(
            path,
            $"initial={InitialBallCount}{Environment.NewLine}" +
            $"speed={Speed.ToString("0.###", inv)}{Environment.NewLine}" +
            $"ballsize={BallSize.ToString("0.###", inv)}{Environment.NewLine}" +
            $"autoreset={(AutoReset ? "1" : "0")}{Environment.NewLine}" +
            $"whitebg={(WhiteBackground ? "1" : "0")}{Environment.NewLine}");
    }

    private static bool ParseBool(string value, bool fallback)
    {
        // Accepts 1/true/yes/on and 0/false/no/off in any case; anything else returns the
        // fallback.
        if (string.Equals(value, "1", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "on", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(value, "0", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "false", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "no", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "off", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return fallback;
    }
}
