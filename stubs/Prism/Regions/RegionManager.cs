// Stand-in for Prism's RegionManager (Prism is not served here): only what Torteza calls.
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Prism.Common;
using Prism.Ioc;

namespace Prism.Regions;

/// <summary>
/// Setting the RegionName attached property creates the region at once and registers it with the
/// default manager (the one PrismApplication registers). Navigation to a region that does not
/// exist yet waits until a region of that name is created, and runs once the code creating it,
/// and the layout that follows, have finished.
/// </summary>
public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty =
        DependencyProperty.RegisterAttached(
            "RegionName",
            typeof(string),
            typeof(RegionManager),
            new PropertyMetadata(null, OnRegionNameChanged));

    private static readonly ConditionalWeakTable<DependencyObject, ObservableObject<IRegion>> ObservableRegions = new();

    private static RegionManager _default;

    private readonly RegionCollection _regions = new();

    private readonly List<(string RegionName, Uri Source, NavigationParameters Parameters)> _pending = new();

    /// <summary>
    /// The manager that regions declared in XAML register with; made on first use.
    /// </summary>
    internal static RegionManager Default => _default ??= new RegionManager();

    public IRegionCollection Regions => _regions;

    public static string GetRegionName(DependencyObject regionTarget)
    {
        return (string)regionTarget.GetValue(RegionNameProperty);
    }

    public static void SetRegionName(DependencyObject regionTarget, string regionName)
    {
        regionTarget.SetValue(RegionNameProperty, regionName);
    }

    /// <summary>
    /// Value is the region created on the element, or null while it has none.
    /// </summary>
    public static ObservableObject<IRegion> GetObservableRegion(DependencyObject view)
    {
        return ObservableRegions.GetValue(view, _ => new ObservableObject<IRegion>());
    }

    /// <summary>
    /// Runs on the UI thread: a call from another thread is queued to the application's
    /// dispatcher and returns at once.
    /// </summary>
    public void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        navigationParameters ??= new NavigationParameters();

        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(new Action(() => RequestNavigate(regionName, source, navigationParameters)));
            return;
        }

        if (!_regions.ContainsRegionWithName(regionName))
        {
            _pending.Add((regionName, source, navigationParameters));
            return;
        }

        Navigate(_regions[regionName], source, navigationParameters);
    }

    private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is string name && name.Length > 0)
        {
            Default.CreateRegion(d, name);
        }
    }

    private void CreateRegion(DependencyObject control, string name)
    {
        var region = SelectorRegion.Create(control, name, this);
        _regions.Add(region);
        GetObservableRegion(control).Value = region;

        var waiting = _pending.Where(p => p.RegionName == name).ToList();
        _pending.RemoveAll(p => p.RegionName == name);
        foreach (var request in waiting)
        {
            control.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                new Action(() => Navigate(region, request.Source, request.Parameters)));
        }
    }

    /// <summary>
    /// Reuses a view of the registered type that accepts the context, else creates one by name
    /// from the container; then moves activation to it with the INavigationAware calls.
    /// </summary>
    private static void Navigate(IRegion region, Uri source, NavigationParameters parameters)
    {
        var name = TargetName(source);
        var context = new NavigationContext(source, parameters);
        var previouslyActive = region.ActiveViews.ToList();

        object view = null;
        if (ViewRegistry.NavigationViews.TryGetValue(name, out var viewType))
        {
            view = region.Views.FirstOrDefault(v => v.GetType() == viewType && AcceptsNavigation(v, context));
        }

        if (view == null)
        {
            if (viewType == null)
            {
                throw new InvalidOperationException($"No view is registered for navigation as '{name}'.");
            }

            var container = ContainerLocator.Container
                ?? throw new InvalidOperationException("ContainerLocator.Container is not set.");
            view = container.Resolve(typeof(object), name);
            region.Add(view);
        }

        foreach (var previous in previouslyActive.Where(v => !ReferenceEquals(v, view)))
        {
            foreach (var aware in NavigationAwareParts(previous))
            {
                aware.OnNavigatedFrom(context);
            }
        }

        region.Activate(view);

        foreach (var aware in NavigationAwareParts(view))
        {
            aware.OnNavigatedTo(context);
        }
    }

    private static bool AcceptsNavigation(object view, NavigationContext context)
    {
        return NavigationAwareParts(view).Any(aware => aware.IsNavigationTarget(context));
    }

    /// <summary>
    /// The view's DataContext, then the view itself, whichever are INavigationAware (once each).
    /// </summary>
    private static List<INavigationAware> NavigationAwareParts(object view)
    {
        var parts = new List<INavigationAware>();
        var dataContext = (view as FrameworkElement)?.DataContext;
        if (dataContext is INavigationAware awareContext)
        {
            parts.Add(awareContext);
        }

        if (view is INavigationAware self && !ReferenceEquals(self, dataContext))
        {
            parts.Add(self);
        }

        return parts;
    }

    /// <summary>
    /// "/Settings?x=1" targets "Settings".
    /// </summary>
    private static string TargetName(Uri source)
    {
        var target = source.OriginalString;
        var query = target.IndexOf('?');
        if (query >= 0)
        {
            target = target.Substring(0, query);
        }

        return target.TrimStart('/');
    }
}
