using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Bounce;

public partial class UserGuidePage : ContentPage
{
    public UserGuidePage()
    {
        // Must run before the labels are set, because TitleLabel and BodyLabel stay null until the
        // XAML is loaded.
        InitializeComponent();
        TitleLabel.Text = "Bounce";
        BodyLabel.Text =
            "Metal balls ricochet inside an ellipse until they fill it.\n\n" +
            "Each wall hit launches a ball across the interior at a fairly steady speed. " +
            "When two balls collide they bounce apart, a new color is born after they separate, " +
            "and all three leave in different directions.\n\n" +
            "Open Settings for initial ball count, speed, ball size, black or white background, " +
            "and auto-reset. If auto-reset is off, a Restart button appears when there is no room left to travel.\n\n" +
            "The Windows screensaver uses the same physics. Configure it from the Screen Saver settings dialog.";
    }

    /// <summary>
    /// ".." pops this page off the Shell navigation stack, so this page must have been pushed
    /// through Shell.
    /// </summary>
    private async void OnBackClicked(object? sender, EventArgs e) =>
        await Shell.Current.GoToAsync("..");
}
