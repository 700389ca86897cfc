namespace Bounce;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        // MainPage's Help button navigates here by name; Back returns with "..".
        Routing.RegisterRoute(nameof(UserGuidePage), typeof(UserGuidePage));
    }
}
