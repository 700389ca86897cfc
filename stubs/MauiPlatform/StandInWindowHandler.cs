// Stand-in for the MAUI platform's window handler: it has no platform window, and only hands the
// window the MauiContext that elements find their services through.
using Microsoft.Maui;

namespace MauiPlatform;

public sealed class StandInWindowHandler(IMauiContext mauiContext) : IElementHandler
{
    public IMauiContext? MauiContext { get; private set; } = mauiContext;
    public IElement? VirtualView { get; private set; }
    public object? PlatformView => null;

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}
