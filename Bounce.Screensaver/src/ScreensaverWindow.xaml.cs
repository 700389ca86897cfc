/*
 * Runs one animated bounce field in a window whose behaviour depends on the run mode. In
 * screensaver and windowed modes it covers the whole virtual screen; in preview mode it is
 * reparented as a child of the host's window. The constructor loads saved settings, pushes them
 * into the engine and wires up input. OnLoaded positions the window, sizes the engine and
 * subscribes OnFrame to WPF's per-frame rendering event, which advances the engine by the measured
 * elapsed time and repaints the surface. Edits made in the embedded settings panel are saved and
 * re-applied live, and OnClosed undoes the frame subscription, the preview timer and any cursor
 * hiding.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Bounce.Core;

namespace Bounce.Screensaver;

/// <summary>
/// One bounce field. The same window serves all modes: fullscreen on screensaver/windowed,
/// embedded into the host's preview rect (via Win32 reparenting) in preview mode.
/// </summary>
public partial class ScreensaverWindow : Window
{
    private readonly RunMode _mode;
    private readonly nint _previewParent;
    private readonly BounceEngine _engine = new(Environment.TickCount);
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly BounceSettings _settings;
    /// <summary>
    /// Stopwatch ticks at the previous frame; OnFrame turns the difference into elapsed seconds.
    /// </summary>
    private long _lastTicks;
    /// <summary>
    /// Mouse position recorded while exit is not yet armed; a later move of more than 8 units from
    /// it closes the saver.
    /// </summary>
    private Point? _originMouse;
    /// <summary>
    /// Becomes true only after the Background-priority callback queued in OnLoaded runs, so mouse
    /// moves arriving while the window first appears only record the origin.
    /// </summary>
    private bool _exitArmed;
    private DispatcherTimer? _previewWatch;
    /// <summary>
    /// Number of ShowCursor(false) calls not yet balanced; HideCursor and ShowCursor loop on it so
    /// at most one hide is outstanding and closing restores it.
    /// </summary>
    private int _cursorHidden;
    /// <summary>
    /// True in screensaver and preview modes, where RefreshRestart never shows the Restart button,
    /// so the engine always gets AutoReset on there.
    /// </summary>
    private bool _forceAutoReset;
    /// <summary>
    /// Records whether the engine has already been restarted once with a real viewport.
    /// </summary>
    private bool _sized;

    public ScreensaverWindow(RunMode mode, nint previewParent = 0)
    {
        _mode = mode;
        _previewParent = previewParent;
        _settings = BounceSettings.Load(BounceSettings.DefaultDirectory());
        _forceAutoReset = mode is RunMode.Screensaver or RunMode.Preview;

        InitializeComponent();
        ApplyEngineSettings();
        Surface.Engine = _engine;
        Settings.LoadFrom(_settings);
        Settings.Changed += OnSettingsChanged;
        Settings.CloseRequested += () => SettingsHost.Visibility = Visibility.Collapsed;

        Loaded += OnLoaded;
        Closed += OnClosed;
        SizeChanged += (_, _) => FitEngine();
        KeyDown += OnKeyDown;
        MouseMove += OnMouseMove;
        MouseLeftButtonDown += OnMouseLeftButtonDown;
        // The tunnelling PreviewMouseMove also fires when a child control handles the bubbling
        // event, so movement over buttons still counts toward exit.
        PreviewMouseMove += OnMouseMove;
    }

    public static ScreensaverWindow CreatePreview(nint parentHwnd) =>
        new(RunMode.Preview, parentHwnd);

    private bool IsPreview => _mode == RunMode.Preview;
    private bool IsScreensaver => _mode == RunMode.Screensaver;
    private bool ExitOnMouse => IsScreensaver && SettingsHost.Visibility != Visibility.Visible;

    private void ApplyEngineSettings()
    {
        // The clone keeps the forced AutoReset on the engine's copy only; _settings, which is what
        // gets saved, keeps the user's choice.
        var s = _settings.Clone();
        if (_forceAutoReset) s.AutoReset = true;
        _engine.ApplySettings(s);
        Background = s.WhiteBackground ? Brushes.White : Brushes.Black;
        RefreshRestart();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (IsPreview)
        {
            SettingsButton.Visibility = Visibility.Collapsed;
            RestartButton.Visibility = Visibility.Collapsed;
            AttachPreview();
        }
        else
        {
            CoverVirtualScreen();
            if (IsScreensaver)
            {
                Topmost = true;
                HideCursor();
                SettingsButton.Visibility = Visibility.Collapsed;
                // Arming at Background priority defers it until the dispatcher has worked through
                // higher-priority queued work such as layout and rendering.
                Dispatcher.BeginInvoke(() => _exitArmed = true,
                    DispatcherPriority.Background);
            }
            else
            {
                ShowInTaskbar = true;
            }
        }
        FitEngine();
        _lastTicks = _clock.ElapsedTicks;
        CompositionTarget.Rendering += OnFrame;
    }

    private void CoverVirtualScreen()
    {
        WindowState = WindowState.Normal; // allow resize
        Left = SystemParameters.VirtualScreenLeft;
        Top = SystemParameters.VirtualScreenTop;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;
    }

    /// <summary>Reparent into the host's preview HWND (borderless child, per the .scr contract).</summary>
    private void AttachPreview()
    {
        if (_previewParent == 0) return;
        // EnsureHandle creates the native window if needed, so it exists before SetParent.
        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
        NativeMethods.SetParent(hwnd, _previewParent);
        var style = NativeMethods.GetWindowLongPtr(hwnd, NativeMethods.GWL_STYLE);
        // Adding WS_CHILD makes the window a child clipped to the host's preview area.
        style = style | NativeMethods.WS_CHILD | NativeMethods.WS_VISIBLE;
        NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_STYLE, style);
        if (NativeMethods.GetClientRect(_previewParent, out var rc))
        {
            int w = Math.Max(1, rc.Right - rc.Left);
            int h = Math.Max(1, rc.Bottom - rc.Top);
            NativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, w, h,
                NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
            // Width and Height mirror the host's client size, so FitEngine's fallback has real
            // dimensions before layout measures the surface.
            Width = w;
            Height = h;
        }
        // Every 400 ms the timer checks whether the host window still exists, and closes the
        // preview once it is gone.
        _previewWatch = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        _previewWatch.Tick += (_, _) =>
        {
            if (_previewParent == 0 || !NativeMethods.IsWindow(_previewParent)) Close();
        };
        _previewWatch.Start();
    }

    /// <summary>Fit once the native window has real pixel dimensions; until then keep running.</summary>
    private void FitEngine()
    {
        double w = Surface.ActualWidth, h = Surface.ActualHeight;
        // Before layout the surface reports a near-zero size, so the window size, floored at 8, is
        // used instead.
        if (w < 8 || h < 8)
        {
            w = Math.Max(8, Width);
            h = Math.Max(8, Height);
        }
        _engine.SetViewport((float)w, (float)h);
        // Only the first call restarts the engine, so the initial layout uses a real viewport;
        // later resizes just change the viewport.
        if (!_sized && w >= 8 && h >= 8)
        {
            _engine.Restart();
            _sized = true;
        }
        Surface.WhiteBackground = _settings.WhiteBackground;
    }

    private void OnFrame(object? sender, EventArgs e)
    {
        long now = _clock.ElapsedTicks;
        // Converts ticks to seconds: with a Frequency of 10,000,000, a 166,667-tick gap gives dt ≈
        // 0.0167.
        double dt = (double)(now - _lastTicks) / Stopwatch.Frequency;
        _lastTicks = now;
        // A zero or negative step is skipped, such as a second Rendering callback with no time
        // elapsed.
        if (dt <= 0) return;

        _engine.Update((float)dt);
        // Re-evaluated every frame because the engine's jam state can change during Update.
        RefreshRestart();
        Surface.InvalidateVisual();
    }

    private void OnSettingsChanged()
    {
        // The panel writes into _settings, which is saved first; ApplyEngineSettings then pushes a
        // clone of it to the engine.
        Settings.ApplyTo(_settings);
        _settings.Save(BounceSettings.DefaultDirectory());
        ApplyEngineSettings();
        Surface.WhiteBackground = _settings.WhiteBackground;
        Surface.InvalidateVisual();
    }

    private void SettingsButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Marking the click handled stops it from bubbling on as a window click.
        e.Handled = true;
        Settings.LoadFrom(_settings);
        SettingsHost.Visibility = Visibility.Visible;
        // The cursor is shown so the panel can be used with the mouse.
        ShowCursor();
    }

    private void RestartButton_OnClick(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        _engine.Restart();
        RefreshRestart();
        Surface.InvalidateVisual();
    }

    private void RefreshRestart()
    {
        // The Restart button appears only in windowed mode with auto reset off, and only while the
        // engine reports a jam.
        if (IsPreview || IsScreensaver || _forceAutoReset || _settings.AutoReset)
        {
            RestartButton.Visibility = Visibility.Collapsed;
            return;
        }
        RestartButton.Visibility = _engine.IsJammed ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SettingsHost_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Only a click whose original source is the host itself, the backdrop rather than the
        // panel's controls, dismisses it; every click is marked handled so none reaches the window
        // handler.
        if (ReferenceEquals(e.OriginalSource, SettingsHost))
            SettingsHost.Visibility = Visibility.Collapsed; // click on the dim backdrop dismisses
        e.Handled = true;
    }

    private void SettingsButton_OnMouseEnter(object sender, MouseEventArgs e)
    {
        SettingsButton.Opacity = 1;
        ShowCursor();
    }

    private void SettingsButton_OnMouseLeave(object sender, MouseEventArgs e) => SettingsButton.Opacity = 0.55;

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // Escape first dismisses an open settings overlay. Otherwise it closes the window in
            // screensaver or windowed mode, and preview ignores it.
            if (SettingsHost.Visibility == Visibility.Visible)
            {
                SettingsHost.Visibility = Visibility.Collapsed;
                e.Handled = true;
            }
            else if (IsScreensaver || _mode == RunMode.Windowed)
            {
                Close();
            }
        }
        else if (e.Key == Key.S && (Keyboard.Modifiers & ModifierKeys.Control) == 0 &&
                 !IsScreensaver && !IsPreview)
        {
            SettingsButton_OnClick(sender, new RoutedEventArgs());
        }
        else if (IsScreensaver && SettingsHost.Visibility != Visibility.Visible)
        {
            Close(); // any other key exits the saver
        }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // Movement only exits in screensaver mode while the settings overlay is hidden.
        if (!ExitOnMouse) return;
        if (!_exitArmed)
        {
            _originMouse = e.GetPosition(this);
            return;
        }
        var p = e.GetPosition(this);
        _originMouse ??= p;
        double dx = p.X - _originMouse.Value.X, dy = p.Y - _originMouse.Value.Y;
        // Compares squared distance with 64: a move of (5, 6) gives 61 and stays open, while (6,
        // 6) gives 72 and closes.
        if (dx * dx + dy * dy > 8 * 8) Close();
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (SettingsHost.Visibility == Visibility.Visible) return;
        // Clicks on the two buttons never close the saver.
        if (ReferenceEquals(e.OriginalSource, SettingsButton) ||
            ReferenceEquals(e.OriginalSource, RestartButton)) return;
        if (IsScreensaver) Close();
    }

    private void HideCursor()
    {
        while (_cursorHidden < 1)
        {
            NativeMethods.ShowCursor(false);
            _cursorHidden++;
        }
    }

    private void ShowCursor()
    {
        while (_cursorHidden > 0)
        {
            NativeMethods.ShowCursor(true);
            _cursorHidden--;
        }
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // CompositionTarget.Rendering is a static event, so without unsubscribing it would keep
        // calling OnFrame on the closed window.
        CompositionTarget.Rendering -= OnFrame;
        _previewWatch?.Stop();
        ShowCursor();
    }
}
