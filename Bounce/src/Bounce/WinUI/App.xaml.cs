using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Windows.ApplicationModel;
using Windows.Storage;

#pragma warning disable CA1416, IDE0130, IDE0079, IDE0022
namespace Bounce.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
            // Loads the WinUI resources declared in App.xaml; it must run before MAUI builds any
            // platform view.
            InitializeComponent();   
    }

    /// <summary>
    /// Creates a MAUI application instance that represents this UWP application.
    /// </summary>
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
