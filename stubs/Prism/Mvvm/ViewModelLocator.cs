// Stand-in for Prism's ViewModelLocator (Prism is not served here): only what Torteza calls.
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm;

/// <summary>
/// AutoWireViewModel="True" sets the view's DataContext at once, inside the property-changed
/// callback, so code right after InitializeComponent already sees the view model.
/// </summary>
public static class ViewModelLocator
{
    public static readonly DependencyProperty AutoWireViewModelProperty =
        DependencyProperty.RegisterAttached(
            "AutoWireViewModel",
            typeof(bool?),
            typeof(ViewModelLocator),
            new PropertyMetadata(null, OnAutoWireViewModelChanged));

    public static bool? GetAutoWireViewModel(DependencyObject obj)
    {
        return (bool?)obj.GetValue(AutoWireViewModelProperty);
    }

    public static void SetAutoWireViewModel(DependencyObject obj, bool? value)
    {
        obj.SetValue(AutoWireViewModelProperty, value);
    }

    private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((bool?)e.NewValue != true || d is not FrameworkElement view)
        {
            return;
        }

        var viewModelType = FindViewModelType(view.GetType());
        if (viewModelType == null)
        {
            return;
        }

        var container = ContainerLocator.Container;
        view.DataContext = container != null
            ? container.Resolve(viewModelType)
            : Activator.CreateInstance(viewModelType);
    }

    /// <summary>
    /// Torteza.Views.XView and Torteza.Views.X both map to Torteza.ViewModels.XViewModel, looked
    /// up in the view's assembly. Null when there is no such type.
    /// </summary>
    private static Type FindViewModelType(Type viewType)
    {
        var segments = (viewType.Namespace ?? string.Empty).Split('.');
        for (var i = 0; i < segments.Length; i++)
        {
            if (segments[i] == "Views")
            {
                segments[i] = "ViewModels";
            }
        }

        var name = viewType.Name;
        if (name.EndsWith("View", StringComparison.Ordinal))
        {
            name = name.Substring(0, name.Length - "View".Length);
        }

        var ns = string.Join(".", segments);
        var fullName = ns.Length == 0 ? name + "ViewModel" : ns + "." + name + "ViewModel";
        return viewType.Assembly.GetType(fullName);
    }
}
