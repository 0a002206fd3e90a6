/*
 * Drives the notification bar for licensing and updates. The bar is visible while the product is
 * unlicensed or an update offer is pending; the IsLicensed and ShouldShowUpdates setters raise a
 * notification that recomputes IsShown. License state is applied at construction and on every
 * LicenseChanged event, filling the bar text with an expired notice or the remaining trial days.
 * Update checks read persisted UpdatingData for the auto-check, remind-later and ignored-version
 * settings, and the remind and ignore commands write back to it.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NLog;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Torteza.Data;
using Torteza.License;
using Torteza.Navigation;
using Torteza.Persistence;
using Torteza.Properties;
using Torteza.Updates;

namespace Torteza.ViewModels;

public class NotificationsBarViewModel : BindableBase
{
    private static readonly NLog.ILogger Logger = LogManager.GetLogger(nameof(NotificationsBarViewModel));

    private readonly ISingleEntryRepository<UpdatingData> _updatingDataRepository;
    private readonly IUpdatesProvider _provider;
    /// <summary>
    /// Changed only through the IsLicensed setter, which also notifies IsShown.
    /// </summary>
    private bool _isLicensed = false;
    public bool TrialExpired { get; set; } = false;
    private bool _shouldShowUpdates = false;
    private string _notificationBarText;
    /// <summary>
    /// Version number of the update last offered by CheckUpdates, which IgnoreUpdate stores as the
    /// ignored version.
    /// </summary>
    private long _currentUpdate;
    private readonly string _versionCompact;

    public NotificationsBarViewModel(ILicenseService licenseService,
        ISingleEntryRepository<UpdatingData> updatingDataRepository,
        Torteza.Data.State.IVersionsInfoProvider versionsProvider, IUpdatesProvider provider,
        IRegionManager regionManager)
    {
        _versionCompact = versionsProvider.GetVersionsInfo().Current.VersionCompact;
        // Built once from the current compact version. DownloadUpdates opens this address.
        DownloadUrl = $"https://downloads.example/update?rrasrc=notifcationbar&rraver={_versionCompact}";
        _updatingDataRepository = updatingDataRepository;
        _provider = provider;
        // Default text, replaced right away by the OnLicenseChanged call below.
        NotificationBarText = Resources.TrialVersion_0;

        var li = licenseService.LicenseInfo;
        // Applies the current license before subscribing so the bar is correct from the start and
        // then follows later changes.
        OnLicenseChanged(li);
        licenseService.LicenseChanged += OnLicenseChanged;
        RemindLaterUpdateCommand = new DelegateCommand(RemindLaterUpdate);
        IgnoreUpdateCommand = new DelegateCommand(IgnoreUpdate);
        DownloadUpdatesCommand = new DelegateCommand(DownloadUpdates);
        CheckUpdatesCommand = new DelegateCommand(CheckUpdates);
        GoSettingCommand = MakeGoToSettings(regionManager);
        BuyLicenseCommand = new DelegateCommand(BuyLicense);
    }

    public bool IsShown => !_isLicensed || _shouldShowUpdates;
    public ICommand BuyLicenseCommand { get; }

    public string NotificationBarText
    {
        get => _notificationBarText;
        set => SetProperty(ref _notificationBarText, value);
    }

    public bool IsLicensed
    {
        get => _isLicensed;
        private set
        {
            if (SetProperty(ref _isLicensed, value))
            {
                RaisePropertyChanged(nameof(IsShown));
            }
        }
    }

    public void OnLicenseChanged(LicenseInfo li)
    {
        IsLicensed = li.IsLicensed;
        TrialExpired = li.IsRestricted;

        // Whole days from today to the trial end date. For example, an end date three days ahead
        // gives 3, today gives 0, and yesterday gives -1, which selects the expired text.
        var days = (li.TrialPeriodEnd.Date - DateTime.Today).Days;

        if (TrialExpired || days < 0)
        {
            NotificationBarText = Resources.TrialExpired_0;
        }
        else
        {
            NotificationBarText = string.Format(Resources.LicenseTrialFormat_2, days, li.TrialPeriodEnd);
        }
    }


    public bool ShouldShowUpdates
    {
        get => _shouldShowUpdates;
        private set
        {
            if (SetProperty(ref _shouldShowUpdates, value))
            {
                RaisePropertyChanged(nameof(IsShown));
            }
        }
    }

    public ICommand DownloadUpdatesCommand { get; }
    public ICommand RemindLaterUpdateCommand { get; }
    public ICommand IgnoreUpdateCommand { get; }
    public ICommand CheckUpdatesCommand { get; }
    public ICommand GoSettingCommand { get; }

    private async void CheckUpdates()
    {
        var data = _updatingDataRepository.GetData();

        if (!data.IsAutoCheckEnabled) return;
        // Skips the check for a full day after Remind Later. For example, a click at 10:00 UTC
        // suppresses checks until 10:00 UTC the next day.
        if (data.RemindLaterLastClick.AddDays(1) >= DateTimeOffset.UtcNow) return;
        // With ConfigureAwait(false), the remaining steps, including setting ShouldShowUpdates,
        // may run off the UI thread.
        var result = await _provider.GetUpdatesInfo(false).ConfigureAwait(false);

        if (!result.HasUpdates) return;

        var previousUpdate = data.IgnoredUpdate;
        // Only versions strictly newer than the ignored one are offered; an ignored value equal to
        // the found version hides the offer.
        if (previousUpdate >= result.Info.VersionNumber) return;

        _currentUpdate = result.Info.VersionNumber;
        ShouldShowUpdates = true;
    }

    private static ICommand MakeGoToSettings(IRegionManager regionManager)
    {
        var url = new Uri("Settings", UriKind.Relative);
        var parameters = new NavigationParameters()
        {
            { "SectionName", "License Key" }
        };
        return regionManager.CreateNavigateCommand("ShellTabs", url, parameters);
    }

    private void DownloadUpdates()
    {
        GoToSite(DownloadUrl);
    }

    public string DownloadUrl { get; }

    private void GoToSite(string url)
    {
        try
        {
            // UseShellExecute lets the operating system open the address in its default handler.
            // Failures are only logged.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            var msg = "Error opening project page in browser: " + ex.Message;
            Logger.Error(ex, msg);
        }
    }

    private void RemindLaterUpdate()
    {
        var data = _updatingDataRepository.GetData();
        data.RemindLaterLastClick = DateTimeOffset.UtcNow;
        _updatingDataRepository.UpdateData(data);
        ShouldShowUpdates = false;
    }

    private void IgnoreUpdate()
    {
        // Acts only while an offer is shown, so _currentUpdate holds a version that was actually
        // found.
        if (!ShouldShowUpdates) return;
        var data = _updatingDataRepository.GetData();
        // Never lowers the stored ignored version: with 5 stored and 4 current, 5 stays. Equal
        // values are simply written again.
        if (data.IgnoredUpdate > _currentUpdate) return;
        data.IgnoredUpdate = _currentUpdate;
        _updatingDataRepository.UpdateData(data);
        ShouldShowUpdates = false;
    }

    private void BuyLicense()
    {
        try
        {
            var url = string.Format(Resources.BuyLicenseUrlFormat_0, _versionCompact);
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            var msg = "Some error occurred while going to the site: " + ex.Message;
            Logger.Error(ex, msg);
            // Flushes the log before the modal message box blocks this thread.
            LogManager.Flush();
            MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
