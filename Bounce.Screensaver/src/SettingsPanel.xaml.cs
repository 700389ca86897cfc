/*
 * Edits five settings through three sliders and two checkboxes, raising Changed on each user edit
 * and CloseRequested from its close button. The _suppress flag is set while the constructor runs
 * and while LoadFrom fills the controls, so value changes made in code do not echo back as
 * Changed. Hosts read the current edits with ApplyTo.
 */
using System.Windows;
using System.Windows.Controls;
using Bounce.Core;

namespace Bounce.Screensaver;

/// <summary>
/// The settings editor. Changes apply live: the host observes <see cref="Changed"/> and
/// re-applies the settings to its engine; <see cref="ApplyTo"/> writes the edited
/// configuration back onto a settings instance for persistence.
/// </summary>
public partial class SettingsPanel : System.Windows.Controls.UserControl
{
    public event Action? Changed;
    public event Action? CloseRequested;

    /// <summary>
    /// Starts true so value events raised while InitializeComponent sets up the controls are
    /// ignored.
    /// </summary>
    private bool _suppress = true;

    public SettingsPanel()
    {
        InitializeComponent();
        RefreshCaptions();
        _suppress = false;
    }

    public void LoadFrom(BounceSettings settings)
    {
        _suppress = true;
        CountSlider.Value = settings.InitialBallCount;
        SpeedSlider.Value = settings.Speed;
        SizeSlider.Value = settings.BallSize;
        AutoResetCheck.IsChecked = settings.AutoReset;
        WhiteBgCheck.IsChecked = settings.WhiteBackground;
        RefreshCaptions();
        _suppress = false;
    }

    public void ApplyTo(BounceSettings settings)
    {
        // The count slider is continuous, so 7.6 becomes 8.
        settings.InitialBallCount = (int)Math.Round(CountSlider.Value);
        settings.Speed = (float)SpeedSlider.Value;
        settings.BallSize = (float)SizeSlider.Value;
        settings.AutoReset = AutoResetCheck.IsChecked == true;
        settings.WhiteBackground = WhiteBgCheck.IsChecked == true;
        // Clamp runs after all five fields are written, so it sees the complete edited set.
        settings.Clamp();
    }

    private void Count_OnChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_suppress) return;
        RefreshCaptions();
        Changed?.Invoke();
    }

    private void Speed_OnChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_suppress) return;
        RefreshCaptions();
        Changed?.Invoke();
    }

    private void Size_OnChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_suppress) return;
        RefreshCaptions();
        Changed?.Invoke();
    }

    /// <summary>
    /// Checkboxes have no caption, so they only notify.
    /// </summary>
    private void Flag_OnChanged(object sender, RoutedEventArgs e)
    {
        if (_suppress) return;
        Changed?.Invoke();
    }

    private void Close_OnClick(object sender, RoutedEventArgs e) => CloseRequested?.Invoke();

    private void RefreshCaptions()
    {
        // Slider handlers can fire during InitializeComponent before the caption fields are
        // assigned, so null captions are skipped.
        if (CountCaption is null || SpeedCaption is null || SizeCaption is null) return;
        CountCaption.Text = $"Initial balls: {(int)Math.Round(CountSlider.Value)}";
        // Two-decimal format: a speed of 1.5 shows as "Speed: 1.50".
        SpeedCaption.Text = $"Speed: {SpeedSlider.Value:0.00}";
        SizeCaption.Text = $"Ball size: {SizeSlider.Value:0.00}";
    }
}
