// Stand-in for the vendor's WPF UI kit (not available): a section shown by SideSectionsControl (e.g. a settings page).
namespace GlavSoft.UI.WPF.MVVM;

public interface ISideSectionViewModel
{
    string Title { get; }
}
