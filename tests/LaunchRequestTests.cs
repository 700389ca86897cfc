/*
 * Checks LaunchRequest.Parse on screensaver flags: /s, /p with the handle after a colon or as the
 * next argument, hex with 0x allowed, and /c with an optional handle; any other flag, such as -w
 * or --p, gives windowed mode. Without a known flag, a path ending .scr in any case picks
 * screensaver.
 */
using Bounce.Core;

namespace Bounce.Tests;

public class LaunchRequestTests
{
    [Theory]
    [InlineData(RunMode.Screensaver, 0, "/s")]
    [InlineData(RunMode.Preview, 0x1A2B, "/p", "0x1A2B")]
    [InlineData(RunMode.Preview, 1234, "/p:1234")]
    [InlineData(RunMode.Settings, 0, "/c")]
    [InlineData(RunMode.Settings, 5678, "/c:5678")]
    [InlineData(RunMode.Windowed, 0, "/d")]
    [InlineData(RunMode.Windowed, 0, "-w")]
    [InlineData(RunMode.Windowed, 0, "/x", "--p")]
    public void Parses_the_screensaver_flags(RunMode mode, long hwnd, params string[] args)
    {
        Assert.Equal(new LaunchRequest(mode, (IntPtr)hwnd), LaunchRequest.Parse(args, "Bounce.exe"));
    }

    [Theory]
    [InlineData("Bounce.exe", RunMode.Windowed)]
    [InlineData(@"C:\Windows\Bounce.SCR", RunMode.Screensaver)]
    [InlineData(null, RunMode.Windowed)]
    public void Without_a_flag_the_file_name_decides(string? path, RunMode mode)
    {
        Assert.Equal(mode, LaunchRequest.Parse([], path).Mode);
        Assert.Equal(mode, LaunchRequest.Parse(["/unknown"], path).Mode);
    }
}
