// Stand-in for Prism's view registrations (Prism is not served here): only what Torteza calls.
using System.Collections.Concurrent;

namespace Prism.Ioc;

/// <summary>
/// Names given to RegisterForNavigation and RegisterDialog, read by the region manager and the
/// dialog service. Process-wide, like the one application that fills it.
/// </summary>
internal static class ViewRegistry
{
    public static readonly ConcurrentDictionary<string, Type> NavigationViews = new();

    public static readonly ConcurrentDictionary<string, (Type View, Type ViewModel)> Dialogs = new();
}
