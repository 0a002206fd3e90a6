// Stand-in for the vendor's WPF UI kit (not available): the shell's tab control, building each tab header from the
// view's IShellTabContext (icon, live title, close button).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using GlavSoft.UI.WPF.Data;

namespace GlavSoft.UI.WPF.Controls;

public class ShellTabs : TabControl
{
    private static readonly IValueConverter BoolToVisibility = new BooleanToVisibilityConverter();

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);

        if (element is TabItem tabItem)
        {
            tabItem.Header = CreateHeader(item);
            if (item is FrameworkElement view)
            {
                view.DataContextChanged -= OnViewDataContextChanged;
                view.DataContextChanged += OnViewDataContextChanged;
            }
        }
    }

    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
        if (item is FrameworkElement view)
        {
            view.DataContextChanged -= OnViewDataContextChanged;
        }

        base.ClearContainerForItemOverride(element, item);
    }

    private void OnViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (ItemContainerGenerator.ContainerFromItem(sender) is TabItem tabItem)
        {
            tabItem.Header = CreateHeader(sender);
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

        var margin = new Thickness(0, 0, 6, 0);
        return TryFindResource(key) switch
        {
            ImageSource source => new Image { Source = source, Width = 16, Height = 16, Margin = margin },
            Drawing drawing => new Image { Source = new DrawingImage(drawing), Width = 16, Height = 16, Margin = margin },
            Visual visual => new Rectangle
            {
                Fill = new VisualBrush(visual) { Stretch = Stretch.Uniform },
                Width = 16,
                Height = 16,
                Margin = margin,
            },
            _ => null,
        };
    }
}
