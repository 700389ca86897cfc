namespace Bounce;
/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : global::Microsoft.Maui.Controls.Application
{
    public App()
    {
        // Loads App.xaml, merging Colors.xaml before Styles.xaml, whose StaticResource lookups
        // need those colours.
        InitializeComponent();
    }

    /// <summary>
    /// Each window opens over a new AppShell, so navigation state is not shared between windows.
    /// </summary>
    protected override global::Microsoft.Maui.Controls.Window CreateWindow(global::Microsoft.Maui.IActivationState? activationState) => 
        new Microsoft.Maui.Controls.Window(new AppShell()){Title = "Bounce"};
}
