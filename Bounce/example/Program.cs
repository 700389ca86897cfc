// Starts the app on a machine without a MAUI platform and does the platform's part: the UI-thread
// dispatcher, the window and its handler, the canvas size, the page appearing and the timer loop.
// Usage: <frame.png> <width> <height> <seconds>
using System.Globalization;
using Bounce;
using Bounce.Views;
using MauiPlatform;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using SkiaSharp;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: <frame.png> <width> <height> <seconds>");
    return 2;
}
int width = int.Parse(args[1], CultureInfo.InvariantCulture);
int height = int.Parse(args[2], CultureInfo.InvariantCulture);
double seconds = double.Parse(args[3], CultureInfo.InvariantCulture);

var dispatcher = new UiThreadDispatcher();
DispatcherProvider.SetCurrent(dispatcher);

var window = StandInPlatform.OpenWindow(MauiProgram.CreateMauiApp());
var page = StandInPlatform.ShownPage((Shell)window.Page!);
var view = page.GetVisualTreeDescendants().OfType<BounceView>().Single();

SKImage? frame = null;
view.PaintSurface += (_, e) =>
{
    frame?.Dispose();
    frame = e.Surface.Snapshot();
};
((IView)view).Arrange(new Rect(0, 0, width, height));
((IPageController)page).SendAppearing();
dispatcher.RunFor(TimeSpan.FromSeconds(seconds));

if (frame is null)
{
    Console.Error.WriteLine("nothing was painted");
    return 1;
}
using (var png = frame.Encode(SKEncodedImageFormat.Png, 100))
    File.WriteAllBytes(args[0], png.ToArray());
Console.WriteLine($"balls: {view.Engine.BallCount}, jammed: {view.Engine.IsJammed}");
return 0;
