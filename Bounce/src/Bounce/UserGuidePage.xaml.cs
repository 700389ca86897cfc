/*
 * Shows UserGuide's title and body in two labels, and its back handler uses the relative Shell
 * route ".." to return to the previous page.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Bounce;

public partial class UserGuidePage : ContentPage
{
    public UserGuidePage()
    {
        InitializeComponent();
        TitleLabel.Text = UserGuide.Title;
        BodyLabel.Text = UserGuide.Body;
    }

    private async void OnBackClicked(object? sender, EventArgs e) =>
        await Shell.Current.GoToAsync("..");
}
