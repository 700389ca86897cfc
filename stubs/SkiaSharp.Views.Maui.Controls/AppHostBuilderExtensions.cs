// Stand-in for UseSkiaSharp() of the package SkiaSharp.Views.Maui.Controls. The real one registers
// the platform handlers of its views; the stand-in views paint without a platform, so there is
// nothing to register.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
}
