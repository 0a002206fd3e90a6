// Stand-in for Prism's Selector region adapter (Prism is not served here): only what Torteza calls.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Prism.Regions;

/// <summary>
/// A region hosted by a Selector, such as a TabControl: the views are its Items and the selected
/// item is the active view.
/// </summary>
internal sealed class SelectorRegion : IRegion
{
    private readonly Selector _control;

    private SelectorRegion(string name, Selector control, IRegionManager regionManager)
    {
        Name = name;
        _control = control;
        RegionManager = regionManager;
    }

    public static IRegion Create(DependencyObject control, string name, IRegionManager regionManager) =>
        control is Selector selector
            ? new SelectorRegion(name, selector, regionManager)
            : throw new InvalidOperationException(
                $"Region '{name}' cannot be hosted by {control.GetType().FullName}: only a Selector is supported.");

    public string Name { get; }

    public IRegionManager RegionManager { get; }

    public IEnumerable<object> Views => _control.Items.Cast<object>().ToList();

    public IEnumerable<object> ActiveViews =>
        _control.SelectedItem != null ? new[] { _control.SelectedItem } : Array.Empty<object>();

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
        _control.SelectedItem = view;
    }
}
