using System.Globalization;

namespace Bounce.Core;

/// <summary>
/// Parses screensaver command-line conventions. Screensaver hosts pass a single
/// flag plus an optional parent window handle (e.g. /p HWND for preview, /c for settings).
/// </summary>
public readonly record struct LaunchRequest(RunMode Mode, IntPtr ParentHwnd)
{
    public static LaunchRequest Parse(IReadOnlyList<string>? args, string? executablePath = null)
    {
        if (args is null || args.Count == 0)
        {
            // If the binary is launched directly without args (hostless startup),
            // infer the user's intent from the file name: "foo.scr" means screensaver.
            if (LooksLikeScreensaverFile(executablePath))
                return new(RunMode.Screensaver, IntPtr.Zero);
            return new(RunMode.Windowed, IntPtr.Zero);
        }

        // The first recognised flag wins; later arguments and unknown flags are ignored.
        for (int i = 0; i < args.Count; i++)
        {
            string raw = args[i];
            if (string.IsNullOrWhiteSpace(raw)) continue;
            SplitFlag(raw, out string flag, out string? inlineValue);

            if (flag is "s" or "screensaver")
                return new(RunMode.Screensaver, IntPtr.Zero);
            if (flag is "c" or "config" or "configure")
                return new(RunMode.Settings, ReadHwnd(inlineValue, args, i));
            if (flag is "p" or "preview")
                return new(RunMode.Preview, ReadHwnd(inlineValue, args, i));
            // "d" is treated the same as windowed mode.
            if (flag is "w" or "windowed" or "d")
                return new(RunMode.Windowed, IntPtr.Zero);
        }

        // Arguments with no recognised flag fall back to the same file-name hint as an empty list.
        if (LooksLikeScreensaverFile(executablePath))
            return new(RunMode.Screensaver, IntPtr.Zero);
        return new(RunMode.Windowed, IntPtr.Zero);
    }

    public static bool LooksLikeScreensaverFile(string? path)
        => !string.IsNullOrWhiteSpace(path) &&
           path.EndsWith(".scr", StringComparison.OrdinalIgnoreCase);

    private static void SplitFlag(string raw, out string flag, out string? inlineValue)
    {
        raw = raw.Trim();
        // Only one leading '/' or '-' is removed, so "--p" yields the flag "-p", which matches
        // nothing.
        if (raw.StartsWith('/') || raw.StartsWith('-'))
            raw = raw[1..];

        // Only the first colon splits, so "/p:1:2" gives the inline value "1:2".
        int colon = raw.IndexOf(':');
        if (colon < 0)
        {
            flag = raw.Trim().ToLowerInvariant();
            inlineValue = null;
            return;
        }
        flag = raw[..colon].Trim().ToLowerInvariant();
        inlineValue = raw[(colon + 1)..].Trim();
    }

    /// <summary>
    /// An inline value that fails to parse still falls through to the next argument; zero means no
    /// parent was found.
    /// </summary>
    private static IntPtr ReadHwnd(string? inlineValue, IReadOnlyList<string> args, int flagIndex)
    {
        // /p:0x1234 form
        if (!string.IsNullOrWhiteSpace(inlineValue))
            if (TryParseHwnd(inlineValue, out IntPtr inlineHwnd)) return inlineHwnd;

        // /p 0x1234 form (Windows style separate argument)
        if (flagIndex + 1 < args.Count)
            if (TryParseHwnd(args[flagIndex + 1], out IntPtr hwnd)) return hwnd;

        return IntPtr.Zero;
    }

    private static bool TryParseHwnd(string text, out IntPtr hwnd)
    {
        hwnd = IntPtr.Zero;
        text = text.Trim();
        // Hex is the common form on Windows screensaver hosts: "/p 0x00012345"
        if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            // On 64-bit processes the full hex width is tried first; otherwise only values fitting
            // an int are accepted.
            if (IntPtr.Size == 8 && long.TryParse(text.AsSpan(2), NumberStyles.HexNumber, null, out long hl))
            { hwnd = (IntPtr)hl; return true; }
            if (int.TryParse(text.AsSpan(2), NumberStyles.HexNumber, null, out int hi))
            { hwnd = hi; return true; }
            return false;
        }

        // Decimal values parse as long, using the current culture.
        if (long.TryParse(text, out long dl))
        { hwnd = (IntPtr)dl; return true; }
        return false;
    }
}

public enum RunMode
{
    Windowed,
    Screensaver,
    Preview,
    Settings,
}
