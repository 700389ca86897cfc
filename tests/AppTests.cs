/*
 * Drives the whole app through StandInPlatform. The constructor opens the window, finds MainPage
 * and its one BounceView, counts paints, shows the page, gives the view 400x300 and runs the
 * dispatcher for 100 ms so timer ticks fire. Each test then clicks buttons by their text or sets
 * named controls, and checks the engine, the page and the saved file. Queued work only runs inside
 * RunFor, so a step that queues navigation or ticks is followed by a RunFor call before its
 * asserts.
 */
using Bounce.Core;
using Bounce.Views;
using MauiPlatform;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Bounce.Tests;

/// <summary>
/// The app as the example starts it: MauiProgram, App, AppShell, MainPage and its BounceView,
/// run through the platform stand-ins, with settings.txt in a temporary folder.
/// </summary>
public sealed class AppTests : IDisposable
{
    private readonly string _dataHome = Directory.CreateTempSubdirectory("bounce-app-").FullName;
    private readonly UiThreadDispatcher _dispatcher = new();
    private readonly Shell _shell;
    private readonly MainPage _page;
    private readonly BounceView _view;
    private int _paints;

    public AppTests()
    {
        // Set before CreateMauiApp so the settings the app loads and saves go to the temporary
        // folder, where SavedSettings reads them back.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        // Timers and dispatched actions the app creates then queue here and run only on this
        // thread during RunFor.
        DispatcherProvider.SetCurrent(_dispatcher);
        _shell = (Shell)StandInPlatform.OpenWindow(MauiProgram.CreateMauiApp()).Page!;
        _page = (MainPage)StandInPlatform.ShownPage(_shell);
        _view = _page.GetVisualTreeDescendants().OfType<BounceView>().Single();
        // Counts PaintSurface events; the first test needs more than two after the 100 ms run,
        // which proves the timer keeps repainting.
        _view.PaintSurface += (_, _) => _paints++;
        ((IPageController)_page).SendAppearing();
        ((IView)_view).Arrange(new Rect(0, 0, 400, 300));
        _dispatcher.RunFor(TimeSpan.FromMilliseconds(100));
    }

    public void Dispose()
    {
        ((IPageController)_page).SendDisappearing();
        Directory.Delete(_dataHome, recursive: true);
    }

    /// <summary>
    /// Looks up a control by the x:Name it has in the page's XAML.
    /// </summary>
    private T Named<T>(string name) where T : Element => _page.FindByName<T>(name);

    /// <summary>
    /// Single throws if no button or several carry this text, so a renamed or duplicated button
    /// fails the test; SendClicked raises Clicked as a tap would.
    /// </summary>
    private static void Click(Page page, string text) =>
        ((IButtonController)page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text)).SendClicked();

    private string SavedSettings() =>
        File.ReadAllText(Path.Combine(_dataHome, "telreVex", "Bounce", BounceSettings.FileName));

    [Fact]
    public void Main_screen_sizes_the_engine_to_the_view_and_paints_every_tick()
    {
        Assert.True(_paints > 2);
        // The engine's viewport must equal the size passed to Arrange.
        Assert.Equal((400f, 300f), (_view.Engine.ViewportWidth, _view.Engine.ViewportHeight));
        Assert.True(_view.Engine.BallCount >= 2);
    }

    [Fact]
    public void Settings_overlay_applies_and_saves_live_and_closes()
    {
        Click(_page, "Settings");
        Assert.True(Named<Grid>("SettingsHost").IsVisible);

        // 7.4 must already be saved as the whole count 7, on the change itself, with no Close or
        // dispatcher run in between.
        Named<Slider>("CountSlider").Value = 7.4;
        Assert.Contains("initial=7", SavedSettings());

        Named<Switch>("WhiteBgSwitch").IsToggled = true;
        Assert.Contains("whitebg=1", SavedSettings());
        Assert.Equal(Colors.White, _page.BackgroundColor);
        Assert.True(_view.WhiteBackground);

        Click(_page, "Close");
        Assert.False(Named<Grid>("SettingsHost").IsVisible);
    }

    [Fact]
    public void Help_opens_the_user_guide_and_Back_returns()
    {
        Click(_page, "Settings");
        Click(_page, "Help");
        // Lets any work the navigation queued on the dispatcher finish before CurrentPage is read.
        _dispatcher.RunFor(TimeSpan.FromMilliseconds(20));

        Assert.False(Named<Grid>("SettingsHost").IsVisible);
        var guide = Assert.IsType<UserGuidePage>(_shell.CurrentPage);
        Assert.Equal(UserGuide.Body, guide.FindByName<Label>("BodyLabel").Text);

        Click(guide, "Back");
        _dispatcher.RunFor(TimeSpan.FromMilliseconds(20));
        Assert.Same(_page, _shell.CurrentPage);
    }

    [Fact]
    public void A_jam_shows_Restart_which_refills_the_field()
    {
        var restart = Named<Button>("RestartButton");
        // A ball size of 3 keeps the packed field small; the 100 ms run lets the timer call Update
        // so the engine finds the jam.
        Named<Slider>("SizeSlider").Value = 3;
        _view.Engine.DebugSetBalls(EngineTests.PackedField(_view.Engine));
        _dispatcher.RunFor(TimeSpan.FromMilliseconds(100));
        Assert.True(_view.Engine.IsJammed);
        Assert.True(restart.IsVisible);

        ((IButtonController)restart).SendClicked();

        Assert.False(restart.IsVisible);
        Assert.False(_view.Engine.IsJammed);
        // 2 is the default initial count, so Restart refills to the saved count, not to the number
        // of jammed balls.
        Assert.Equal(2, _view.Engine.BallCount);
    }
}
