/*
 * Hosts the settings panel on its own, saving every edit immediately and saving once more before
 * closing when the panel asks to close.
 */
using System.Windows;
using Bounce.Core;

namespace Bounce.Screensaver;

/// <summary>Standalone window used by /c: edits and persists settings.</summary>
public partial class SettingsWindow : Window
{
    private readonly BounceSettings _settings;

    public SettingsWindow()
    {
        _settings = BounceSettings.Load(BounceSettings.DefaultDirectory());
        InitializeComponent();
        Settings.LoadFrom(_settings);
        Settings.Changed += () =>
        {
            Settings.ApplyTo(_settings);
            _settings.Save(BounceSettings.DefaultDirectory());
        };
        Settings.CloseRequested += () =>
        {
            // Applying and saving again on close writes the panel's final state even if no Changed
            // event was raised.
            Settings.ApplyTo(_settings);
            _settings.Save(BounceSettings.DefaultDirectory());
            Close();
        };
    }
}
