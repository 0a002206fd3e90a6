using System.Collections.Generic;
using System.Windows.Input;
using GlavSoft.UI.WPF.Data;
using GlavSoft.UI.WPF.MVVM;
using Prism.Mvvm;
using Prism.Regions;
using Torteza.Navigation;

namespace Torteza.ViewModels;

/// <summary>
/// The Settings tab: the sections registered in App, one of them selected. Navigating to Settings
/// again reuses this tab and selects the section named by "SectionName".
/// </summary>
public class SettingsViewModel : BindableBase, INavigationAware, IShellTabContext
{
    private ISideSectionViewModel _selectedSection;

    public SettingsViewModel(ISideSectionViewModel[] sections, IRegionManager regionManager)
    {
        Sections = sections;
        _selectedSection = sections.FirstOrDefault();
        CloseCommand = this.CreateCloseCommand(regionManager);
    }

    public IReadOnlyList<ISideSectionViewModel> Sections { get; }

    public ISideSectionViewModel SelectedSection
    {
        get => _selectedSection;
        set => SetProperty(ref _selectedSection, value);
    }

    public string Title => "Settings";
    public string DisplayedTitle => Title;
    public string IconResourceKey => null;
    public bool IsCloseable => true;
    public ICommand CloseCommand { get; }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// An unknown or missing section name keeps the current section.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        if (navigationContext.Parameters.TryGetValue<string>("SectionName", out var name))
            SelectedSection = Sections.FirstOrDefault(s => s.Title == name) ?? SelectedSection;
    }
}
