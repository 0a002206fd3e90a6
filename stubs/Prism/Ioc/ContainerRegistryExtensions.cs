// Stand-in for Prism's ContainerRegistryExtensions (Prism is not served here): only what Torteza calls.
namespace Prism.Ioc;

public static class ContainerRegistryExtensions
{
    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry)
        where TTo : TFrom
    {
        return containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));
    }

    /// <summary>
    /// Makes TView creatable by name (as object) for region navigation, and records the name so
    /// navigation can recognise existing views of that type. The name defaults to the type name.
    /// </summary>
    public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
    {
        var viewType = typeof(TView);
        if (string.IsNullOrEmpty(name))
        {
            name = viewType.Name;
        }

        ViewRegistry.NavigationViews[name] = viewType;
        containerRegistry.Register(typeof(object), viewType, name);
    }

    /// <summary>
    /// Records the view and view-model types the dialog service shows under the name, which
    /// defaults to the view's type name.
    /// </summary>
    public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
    {
        if (string.IsNullOrEmpty(name))
        {
            name = typeof(TView).Name;
        }

        ViewRegistry.Dialogs[name] = (typeof(TView), typeof(TViewModel));
    }
}
