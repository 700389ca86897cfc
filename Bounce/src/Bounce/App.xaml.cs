namespace Bounce;
/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Application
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
    protected override Window CreateWindow(IActivationState? activationState) => 
        new Window(new AppShell()){Title = "Bounce"};
}
