// Stand-in for the vendor's WPF UI kit (not available): a list of sections on the left and the selected section's
// content on the right.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using GlavSoft.UI.WPF.MVVM;

namespace GlavSoft.UI.WPF.Controls;

public class SideSectionsControl : Control
{
    public static readonly DependencyProperty SectionsProperty = DependencyProperty.Register(
        nameof(Sections), typeof(IEnumerable<ISideSectionViewModel>), typeof(SideSectionsControl),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register(
        nameof(SelectedSection), typeof(object), typeof(SideSectionsControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public SideSectionsControl()
    {
        Template = CreateTemplate();
    }

    public IEnumerable<ISideSectionViewModel> Sections
    {
        get => (IEnumerable<ISideSectionViewModel>)GetValue(SectionsProperty);
        set => SetValue(SectionsProperty, value);
    }

    public object SelectedSection
    {
        get => GetValue(SelectedSectionProperty);
        set => SetValue(SelectedSectionProperty, value);
    }

    private static ControlTemplate CreateTemplate()
    {
        var grid = new FrameworkElementFactory(typeof(Grid));

        var listColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
        listColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
        var contentColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
        contentColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
        grid.AppendChild(listColumn);
        grid.AppendChild(contentColumn);

        var list = new FrameworkElementFactory(typeof(ListBox));
        list.SetValue(Grid.ColumnProperty, 0);
        list.SetValue(FrameworkElement.MinWidthProperty, 160.0);
        list.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(ISideSectionViewModel.Title));
        list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(Sections))
        {
            RelativeSource = RelativeSource.TemplatedParent,
        });
        list.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedSection))
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Mode = BindingMode.TwoWay,
        });
        grid.AppendChild(list);

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(Grid.ColumnProperty, 1);
        content.SetValue(FrameworkElement.MarginProperty, new Thickness(12, 0, 0, 0));
        content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(SelectedSection))
        {
            RelativeSource = RelativeSource.TemplatedParent,
        });
        grid.AppendChild(content);

        return new ControlTemplate(typeof(SideSectionsControl)) { VisualTree = grid };
    }
}
