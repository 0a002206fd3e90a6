/*
 * Shell tab that stands in for content needing activation. It is not closeable, and its one
 * command opens the Settings view at the "License Key" section in the ShellTabs region.
 */
using System;
using System.Windows.Input;
using GlavSoft.UI.WPF.Data;
using GlavSoft.UI.WPF.MVVM;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Torteza.ViewModels;

public class NotRegisteredStubViewModel : BindableBase, IShellTabContext
{
    private readonly IRegionManager _regionManager;

    public string Title { get; } = "Activation Required";
    public string DisplayedTitle { get; } = "Activation Required";

    public string IconResourceKey { get; } = "NotRegisteredIcon";

    public bool IsCloseable { get; } = false;

    public ICommand CloseCommand { get; } = CommandEx.StubCommand;

    public NotRegisteredStubViewModel(IRegionManager regionManager)
    {
        _regionManager = regionManager;
        GoToSettingsCommand = new DelegateCommand(ExecuteGoToSettings);
    }

    public ICommand GoToSettingsCommand { get; }

    private void ExecuteGoToSettings()
    {
        var url = new Uri("Settings", UriKind.Relative);
        var parameters = new NavigationParameters
        {
            { "SectionName", "License Key" }
        };
        // Navigation is requested through the region manager without a callback, so nothing here
        // checks whether it succeeded.
        _regionManager.RequestNavigate("ShellTabs", url, parameters);
    }
}
