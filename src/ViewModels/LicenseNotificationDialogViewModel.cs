/*
 * Builds the trial reminder text once, at construction, from the whole days between today and the
 * trial end. It also offers a command that opens the Settings tab on the licence key section and
 * then raises RequestClose.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Torteza.License;

namespace Torteza.ViewModels;

/// <summary>
/// Trial reminder: tells the days left and offers the licence key settings.
/// </summary>
public class LicenseNotificationDialogViewModel : BindableBase
{
    public LicenseNotificationDialogViewModel(ILicenseService licenseService, IRegionManager regionManager)
    {
        // Both sides are whole dates, so a trial ending later today gives 0 days. An end already
        // past gives a negative number, which the message shows as it is.
        var days = (licenseService.LicenseInfo.TrialPeriodEnd.Date - DateTime.Today).Days;
        Message = $"Trial version: {days} days left. Enter a license key to keep using the program.";
        EnterLicenseCommand = new DelegateCommand(() =>
        {
            // The name matches the Title of LicenseKeySectionViewModel, which
            // SettingsViewModel.OnNavigatedTo uses to select that section.
            regionManager.RequestNavigate("ShellTabs", new Uri("Settings", UriKind.Relative),
                new NavigationParameters { { "SectionName", "License Key" } });
            RequestClose?.Invoke();
        });
    }

    public string Message { get; }

    public ICommand EnterLicenseCommand { get; }

    public event Action RequestClose;
}
