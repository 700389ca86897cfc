using System.Windows;
using Bounce.Core;

namespace Bounce.Screensaver;

/// <summary>Screen saver entry point: dispatches on the /s /p /c command line.</summary>
public partial class App : System.Windows.Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Environment.ProcessPath goes to the parser with the arguments; the preview branch gets
        // the parent window handle from the request.
        var request = LaunchRequest.Parse(e.Args, Environment.ProcessPath);

        switch (request.Mode)
        {
            case RunMode.Preview:  ScreensaverWindow.CreatePreview(request.ParentHwnd).Show(); break;
            case RunMode.Settings: new SettingsWindow().Show(); break;
            // Anything that is neither preview nor settings opens a full window, so both
            // Screensaver and Windowed end up here.
            default:               new ScreensaverWindow(request.Mode).Show(); break; // Screensaver, Windowed
        }
    }
}
