/*
 * Hosts a bouncing-ball canvas by wiring a BounceEngine, seeded from the tick count, to a
 * BounceView, with a settings overlay whose sliders and switches edit one shared BounceSettings
 * object. Each control handler writes its new value into the settings and then calls Persist,
 * which clamps the values, pushes them to the engine and saves them to disk. The _suppress flag
 * keeps handlers inert while stored values are copied into the controls, so filling the UI never
 * triggers a save. A restart button is shown only when the engine reports a jam and auto-reset is
 * off.
 */
using Bounce.Core;
using Bounce.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Bounce;

public partial class MainPage : ContentPage
{
	private readonly BounceSettings _settings;
	private readonly BounceEngine _engine = new(Environment.TickCount);
	private BounceView? _view;
	/// <summary>
	/// Starts true so control events raised during construction, before the settings and view are
	/// wired, are ignored.
	/// </summary>
	private bool _suppress = true;

	public MainPage()
	{
		InitializeComponent();

		_settings = BounceSettings.Load(BounceSettings.DefaultDirectory());
		// Settings reach the engine before the view is created, so the first frame already uses
		// the loaded values.
		_engine.ApplySettings(_settings);

		_view = new BounceView(_engine) { WhiteBackground = _settings.WhiteBackground };
		_view.JammedChanged += OnJammedChanged;
		CanvasHost.Content = _view;

		LoadSettingsUi();
		ApplyChrome();
		_suppress = false;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// The screen is kept awake only while the page is visible; OnDisappearing turns this off
		// again.
		DeviceDisplay.KeepScreenOn = true;
		_view?.Start();
		RefreshRestartVisibility();
	}

	protected override void OnDisappearing()
	{
		DeviceDisplay.KeepScreenOn = false;
		_view?.Stop();
		base.OnDisappearing();
	}

	private void OnJammedChanged(bool jammed)
	{
		// Posts the update to the main thread, so the button is only touched there, whatever
		// thread raises the event.
		MainThread.BeginInvokeOnMainThread(RefreshRestartVisibility);
	}

	private void RefreshRestartVisibility()
	{
		// Only useful when auto-reset is off; with auto-reset the engine restarts on its own.
		RestartButton.IsVisible = _engine.IsJammed && !_settings.AutoReset;
	}

	private void OnRestartClicked(object? sender, EventArgs e)
	{
		_engine.Restart();
		RestartButton.IsVisible = false;
		_view?.RequestRedraw();
	}

	private void OnSettingsClicked(object? sender, EventArgs e)
	{
		// Reloads the controls on each opening so they show the stored, clamped values.
		LoadSettingsUi();
		SettingsHost.IsVisible = true;
	}

	private void OnSettingsCloseClicked(object? sender, EventArgs e) => CloseSettings();

	private void OnSettingsScrimTapped(object? sender, TappedEventArgs e) => CloseSettings();

	private void CloseSettings()
	{
		Persist();
		SettingsHost.IsVisible = false;
	}

	private async void OnHelpClicked(object? sender, EventArgs e)
	{
		// Saves and hides the overlay just as CloseSettings does, then navigates to the guide
		// page.
		Persist();
		SettingsHost.IsVisible = false;
		await Shell.Current.GoToAsync(nameof(UserGuidePage));
	}

	private void OnCountChanged(object? sender, ValueChangedEventArgs e)
	{
		if (_suppress) return;
		// The slider is continuous, so the value is rounded and the slider is snapped back, e.g.
		// 7.6 becomes 8.
		_settings.InitialBallCount = (int)Math.Round(e.NewValue);
		CountSlider.Value = _settings.InitialBallCount;
		CountLabel.Text = $"Initial balls: {_settings.InitialBallCount}";
		Persist();
	}

	private void OnSpeedChanged(object? sender, ValueChangedEventArgs e)
	{
		if (_suppress) return;
		_settings.Speed = (float)e.NewValue;
		SpeedLabel.Text = $"Speed: {_settings.Speed:0.00}";
		_engine.ApplySettings(_settings);
		Persist();
	}

	private void OnSizeChanged(object? sender, ValueChangedEventArgs e)
	{
		if (_suppress) return;
		_settings.BallSize = (float)e.NewValue;
		SizeLabel.Text = $"Ball size: {_settings.BallSize:0.00}";
		_engine.ApplySettings(_settings);
		Persist();
		// Ball size changes how balls are drawn, so a redraw is requested at once.
		_view?.RequestRedraw();
	}

	private void OnAutoResetToggled(object? sender, ToggledEventArgs e)
	{
		if (_suppress) return;
		_settings.AutoReset = e.Value;
		Persist();
		RefreshRestartVisibility();
	}
	private void OnWhiteBgToggled(object? sender, ToggledEventArgs e)
	{
		if (_suppress) return;
		_settings.WhiteBackground = e.Value;
		if (_view is not null) _view.WhiteBackground = e.Value;
		Persist();
		ApplyChrome();
		_view?.RequestRedraw();
	}

	private void LoadSettingsUi()
	{
		// Raised so that assigning control values does not run the handlers, which would save
		// half-loaded state.
		_suppress = true;
		CountSlider.Value = _settings.InitialBallCount;
		CountLabel.Text = $"Initial balls: {_settings.InitialBallCount}";
		SpeedSlider.Value = _settings.Speed;
		SpeedLabel.Text = $"Speed: {_settings.Speed:0.00}";
		SizeSlider.Value = _settings.BallSize;
		SizeLabel.Text = $"Ball size: {_settings.BallSize:0.00}";
		AutoResetSwitch.IsToggled = _settings.AutoReset;
		WhiteBgSwitch.IsToggled = _settings.WhiteBackground;
		_suppress = false;
	}

	private void Persist()
	{
		// Clamping first means the engine and the saved file both get in-range values.
		_settings.Clamp();
		_engine.ApplySettings(_settings);
		_settings.Save(BounceSettings.DefaultDirectory());
	}

	private void ApplyChrome()
	{
		var white = _settings.WhiteBackground;
		BackgroundColor = white ? Colors.White : Colors.Black;
		CanvasHost.BackgroundColor = BackgroundColor;
		// Colors are #AARRGGBB, so the leading 99 gives about 60% opacity over the canvas.
		SettingsButton.BackgroundColor = white ? Color.FromArgb("#99FFFFFF") : Color.FromArgb("#99000000");
		SettingsButton.TextColor = white ? Color.FromArgb("#EE111111") : Color.FromArgb("#EEFFFFFF");
		SettingsButton.BorderColor = white ? Color.FromArgb("#55111111") : Color.FromArgb("#55FFFFFF");
		RestartButton.BackgroundColor = white ? Color.FromArgb("#CCF4F7FB") : Color.FromArgb("#CC111318");
		RestartButton.TextColor = white ? Color.FromArgb("#111318") : Color.FromArgb("#F4F7FB");
		RestartButton.BorderColor = white ? Color.FromArgb("#88111111") : Color.FromArgb("#88FFFFFF");
	}
}
