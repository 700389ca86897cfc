// Stand-in for what a MAUI platform head does to show an app: it opens the app's window with a
// handler and a MauiContext, and shows the page of the window's Shell.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace MauiPlatform;

public static class StandInPlatform
{
    /// <summary>Asks the app for its window and attaches a handler made from the app's services.</summary>
    public static Window OpenWindow(MauiApp mauiApp)
    {
        var context = new MauiContext(mauiApp.Services);
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        var window = (Window)app.CreateWindow(new ActivationState(context));
        window.Handler = new StandInWindowHandler(context);
        return window;
    }

    /// <summary>
    /// The page the shell shows: the top of its navigation stack, else its current content, which
    /// is created on first use as a platform's shell renderer does.
    /// </summary>
    public static Page ShownPage(Shell shell) =>
        shell.CurrentPage ??
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
}
