/*
 * The main window checks the license on load and sometimes shows a reminder near the end of a
 * trial. When its template is applied, it navigates the tab region to the start page and adds the
 * activation tab for restricted licenses.
 */
using GlavSoft.RemoteCoreSDK;
using GlavSoft.RemoteCoreSDK.Extensions.Loggers.NLog;
using GlavSoft.UI.WPF.Controls;
using Prism.Regions;
using System;
using System.Windows;
using Torteza.License;

namespace Torteza.Views;

public partial class Shell : ShellBase
{
    private readonly ILicenseService _licenseService;

    public Shell(ILicenseService licenseService)
    {
        InitializeComponent();
        _licenseService = licenseService;
        Loaded += OnLoad;
        ConfirmClose = true;
        Logger = new NLogLogger(LogLevel.VERBOSE, "ShellBase");
    }

    private void OnLoad(object sender, RoutedEventArgs e)
    {
        var licenseInfo = _licenseService.LicenseInfo;
        if (!licenseInfo.IsTrial) return;

        var timeLeft = licenseInfo.TrialPeriodEnd - DateTime.Now;
        // Only trials with 0 to 14 whole days left continue.
        if (timeLeft.Days < 0 || timeLeft.Days > 14) return;

        var random = new Random();
        // Next(1, 3) returns 1 or 2, so with 7 to 14 days left the dialog shows about half the
        // time. With fewer than 7 days it always shows; for example, at 3 days left it appears on
        // every load.
        if (random.Next(1, 3) == 2 || timeLeft.Days < 7)
        {
            var licenseNotificationDialog = new LicenseNotificationDialog();
            licenseNotificationDialog.ShowDialog();
        }
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The region may not exist yet, so both lookups are null-conditional and navigation is
        // skipped if it is missing.
        var region = RegionManager.GetObservableRegion(ShellTabs).Value;
        region?.RegionManager?.RequestNavigate("ShellTabs", "StartPage");
        // A restricted licence adds the Activation Required tab beside the start page.
        if (_licenseService.LicenseInfo.IsRestricted)
            region?.RegionManager?.RequestNavigate("ShellTabs", nameof(NotRegisteredStubView));
    }
}
