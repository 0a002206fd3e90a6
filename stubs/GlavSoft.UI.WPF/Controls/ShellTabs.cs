// Stand-in for the vendor's WPF UI kit (not available): the shell's tab control, building each tab header from the
// view's IShellTabContext (icon, live title, close button).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using GlavSoft.UI.WPF.Data;

namespace GlavSoft.UI.WPF.Controls;

public class ShellTabs : TabControl
{
    private static readonly IValueConverter BoolToVisibility = new BooleanToVisibilityConverter();

    /// <summary>
    /// A view's DataContext is set when the view is created, before the region adds it here.
    /// </summary>
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);
        if (element is TabItem tabItem)
        {
            tabItem.Header = CreateHeader(item);
        }
    }

    private object CreateHeader(object item)
    {
        if (item is not FrameworkElement { DataContext: IShellTabContext ctx })
        {
            return "Home";
        }

        var header = new StackPanel { Orientation = Orientation.Horizontal };

        var icon = CreateIcon(ctx.IconResourceKey);
        if (icon != null)
        {
            header.Children.Add(icon);
        }

        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(IShellTabContext.DisplayedTitle)) { Source = ctx });
        header.Children.Add(title);

        var close = new Button
        {
            Content = "\u00D7",
            Command = ctx.CloseCommand,
            Margin = new Thickness(6, 0, 0, 0),
            Padding = new Thickness(4, 0, 4, 0),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Close",
        };
        close.SetBinding(VisibilityProperty, new Binding(nameof(IShellTabContext.IsCloseable))
        {
            Source = ctx,
            Converter = BoolToVisibility,
        });
        header.Children.Add(close);

        return header;
    }

    private FrameworkElement CreateIcon(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        return TryFindResource(key) is ImageSource source
            ? new Image { Source = source, Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0) }
            : null;
    }
}
