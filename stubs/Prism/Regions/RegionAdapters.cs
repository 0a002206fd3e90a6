// Stand-in for Prism's region adapters (Prism is not served here): only what Torteza calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Prism.Regions;

/// <summary>
/// Picks the region kind by control type: an ItemsControl (a Selector such as a TabControl
/// included) keeps its views in Items, a ContentControl in Content.
/// </summary>
internal static class RegionAdapters
{
    public static IRegion CreateRegion(DependencyObject control, string name, IRegionManager regionManager)
    {
        return control switch
        {
            ItemsControl items => new ItemsControlRegion(name, items, regionManager),
            ContentControl content => new ContentControlRegion(name, content, regionManager),
            _ => throw new InvalidOperationException(
                $"Region '{name}' cannot be hosted by {control.GetType().FullName}: " +
                "only ItemsControl (Selector included) and ContentControl are supported."),
        };
    }
}

/// <summary>
/// Views are the control's Items. In a Selector the selected item is the active view and
/// Activate selects; in a plain ItemsControl every view is active.
/// </summary>
internal sealed class ItemsControlRegion : IRegion
{
    private readonly ItemsControl _control;

    public ItemsControlRegion(string name, ItemsControl control, IRegionManager regionManager)
    {
        Name = name;
        _control = control;
        RegionManager = regionManager;
    }

    public string Name { get; }

    public IRegionManager RegionManager { get; }

    public IEnumerable<object> Views => _control.Items.Cast<object>().ToList();

    public IEnumerable<object> ActiveViews
    {
        get
        {
            if (_control is not Selector selector)
            {
                return Views;
            }

            return selector.SelectedItem != null ? new[] { selector.SelectedItem } : Array.Empty<object>();
        }
    }

    public void Add(object view)
    {
        if (!_control.Items.Contains(view))
        {
            _control.Items.Add(view);
        }
    }

    public void Remove(object view)
    {
        _control.Items.Remove(view);
    }

    public void Activate(object view)
    {
        if (_control is Selector selector)
        {
            selector.SelectedItem = view;
        }
    }
}

/// <summary>
/// The control's Content is the one view, and the active one.
/// </summary>
internal sealed class ContentControlRegion : IRegion
{
    private readonly ContentControl _control;

    public ContentControlRegion(string name, ContentControl control, IRegionManager regionManager)
    {
        Name = name;
        _control = control;
        RegionManager = regionManager;
    }

    public string Name { get; }

    public IRegionManager RegionManager { get; }

    public IEnumerable<object> Views => _control.Content != null ? new[] { _control.Content } : Array.Empty<object>();

    public IEnumerable<object> ActiveViews => Views;

    public void Add(object view)
    {
        _control.Content = view;
    }

    public void Remove(object view)
    {
        if (Equals(_control.Content, view))
        {
            _control.Content = null;
        }
    }

    public void Activate(object view)
    {
        _control.Content = view;
    }
}
