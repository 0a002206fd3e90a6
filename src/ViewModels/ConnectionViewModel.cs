/*
 * Drives the start page from two directions: agent state arrives through
 * ILocalHost.ServerInfoChanged and refreshes the shown ID, the JSON debug text and the access
 * button, while the typed ID and switches become a RunSessionRequest handed to the session
 * service. The connect command is re-evaluated whenever the typed ID or the licence changes. The
 * access command stays disabled while a toggle is running, so two toggles cannot overlap. Config
 * is read from the repository at each use and never kept in a field.
 */
using System.Threading;
using System.Windows.Input;
using GlavSoft.UI.WPF.MVVM;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Torteza.Converters;
using Torteza.Data;
using Torteza.Encryption;
using Torteza.License;
using Torteza.Models;
using Torteza.Navigation;
using Torteza.Persistence;
using Torteza.Services;
using Torteza.Services.LocalHostControl;

namespace Torteza.ViewModels;

/// <summary>
/// The start page: granting access to this computer and connecting to another one by its ID.
/// </summary>
public class ConnectionViewModel : BindableBase
{
    private readonly ISessionService _sessionService;
    private readonly ILicenseService _licenseService;
    private readonly ISingleEntryRepository<AppConfig> _configRepository;
    private readonly ILocalHost _localHost;
    private readonly IPasswordEncryptor _passwordEncryptor;
    private readonly IDialogServiceExt _dialogService;
    private readonly DelegateCommand _connectCommand;
    private readonly DelegateCommand _enableAccessCommand;
    private string _connectId;
    private bool _viewOnly;
    private bool _lowQuality;
    private string _grantId;
    private string _currentStatus;
    private string _debugInfo;
    private bool _isAccessBusy;

    public ConnectionViewModel(ISessionService sessionService, ILicenseService licenseService,
        ISingleEntryRepository<AppConfig> configRepository, ILocalHost localHost,
        IPasswordEncryptor passwordEncryptor, IDialogServiceExt dialogService, IRegionManager regionManager)
    {
        _sessionService = sessionService;
        _licenseService = licenseService;
        _configRepository = configRepository;
        _localHost = localHost;
        _passwordEncryptor = passwordEncryptor;
        _dialogService = dialogService;
        // The can-execute check reads ConnectionEnabled, which nothing observes. Every input it
        // depends on must therefore call RaiseCanExecuteChanged itself, as the ConnectId setter
        // and the LicenseChanged handler do.
        _connectCommand = new DelegateCommand(Connect, () => ConnectionEnabled);
        _enableAccessCommand = new DelegateCommand(ToggleAccess, () => !_isAccessBusy);
        OpenSettingsCommand = regionManager.CreateShellNavigateCommand("Settings");
        licenseService.LicenseChanged += _ => _connectCommand.RaiseCanExecuteChanged();
        localHost.ServerInfoChanged += OnServerInfoChanged;
        // Runs the handler once with the current state, so GrantId, DebugInfo and the access text
        // are filled before the first event arrives. Info may still be null here, and the handler
        // accepts that.
        OnServerInfoChanged(localHost.Info);
    }

    public string ConnectId
    {
        get => _connectId;
        set
        {
            if (SetProperty(ref _connectId, value))
            {
                // ConnectionEnabled is computed from ConnectId, so its change has to be announced
                // by hand.
                RaisePropertyChanged(nameof(ConnectionEnabled));
                _connectCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool ViewOnly
    {
        get => _viewOnly;
        set => SetProperty(ref _viewOnly, value);
    }

    public bool LowQuality
    {
        get => _lowQuality;
        set => SetProperty(ref _lowQuality, value);
    }

    /// <summary>
    /// An ID typed with or without hyphens, while the licence allows sessions.
    /// </summary>
    public bool ConnectionEnabled => ConnectId.ToUint() != null && !_licenseService.LicenseInfo.IsRestricted;

    public ICommand ConnectCommand => _connectCommand;

    public ICommand OpenSettingsCommand { get; }

    /// <summary>
    /// Fills the ID and the saved switches of that session.
    /// </summary>
    public void SetSwitches(uint connectionId)
    {
        // Goes through the ConnectId setter, so ConnectionEnabled and the connect command are
        // refreshed as well.
        ConnectId = connectionId.ToString().Hyphenate();
        // A session that is missing, or has no host or settings, leaves both switches off through
        // the fallbacks below.
        var settings = _sessionService.GetSession(connectionId)?.RemoteHost?.Settings;
        ViewOnly = settings?.IgnoreInput ?? false;
        LowQuality = settings?.LowQuality ?? false;
    }

    private void Connect()
    {
        // The text is parsed again when the command runs. If it no longer parses, the call ends
        // without sending a request.
        var id = ConnectId.ToUint();
        if (id == null) return;
        var config = _configRepository.GetData();
        // The session name is rebuilt from the parsed number, not from the typed text. An ID typed
        // with or without hyphens therefore gives the same name.
        _sessionService.RunSession(new RunSessionRequest(config.Dispatcher, id.ToString().Hyphenate(), id, null,
            ViewOnly, LowQuality));
    }

    public string GrantId
    {
        get => _grantId;
        private set => SetProperty(ref _grantId, value);
    }

    public string CurrentStatus
    {
        get => _currentStatus;
        private set => SetProperty(ref _currentStatus, value);
    }

    public string DebugInfo
    {
        get => _debugInfo;
        private set => SetProperty(ref _debugInfo, value);
    }

    public bool ShowDebugInfo
    {
        // Read from the stored config on every get; no copy is held in this view model.
        get => _configRepository.GetData().ShowDebugInfo;
        set
        {
            var config = _configRepository.GetData();
            config.ShowDebugInfo = value;
            _configRepository.UpdateData(config);
            // With no argument, Prism uses the caller's name, so this announces ShowDebugInfo.
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Access counts as enabled while the agent's gate is connected, with or without an ID yet.
    /// </summary>
    public bool AccessEnabled => _localHost.Info != null;

    public string EnableAccessText => AccessEnabled ? "Disable access" : "Enable access";

    public ICommand EnableAccessCommand => _enableAccessCommand;

    private void OnServerInfoChanged(ServerInfo info)
    {
        // Only the first dispatcher link's ID is shown. Null info, a null list and an empty list
        // all give a null GrantId.
        GrantId = info?.DispatcherInfos?.FirstOrDefault()?.DisplayId;
        // The whole agent state is shown as indented JSON, or null when there is no state.
        DebugInfo = info == null ? null : JsonConvert.SerializeObject(info, Formatting.Indented);
        // Both properties are derived from _localHost.Info, so they must be announced here after
        // each change.
        RaisePropertyChanged(nameof(AccessEnabled));
        RaisePropertyChanged(nameof(EnableAccessText));
    }

    /// <summary>
    /// Uses the stored config as the -a and -d options do. An error is shown to the user.
    /// </summary>
    private async void ToggleAccess()
    {
        // The flag is set before the first await, so the button is already disabled while the
        // operation runs.
        _isAccessBusy = true;
        _enableAccessCommand.RaiseCanExecuteChanged();
        try
        {
            var config = _configRepository.GetData();
            // Whether to disable or enable is decided from the agent state at the moment of the
            // click.
            if (AccessEnabled)
            {
                CurrentStatus = "Disabling access...";
                await Access.Disable(config.LocalHostServiceMode, _localHost);
                // Clears the shown ID at once instead of waiting for the next ServerInfoChanged.
                GrantId = null;
                CurrentStatus = "Access disabled";
                // Returning inside the try still runs the finally block, which re-enables the
                // command.
                return;
            }

            // The stored password is decrypted on each enable. With no licence data, an empty
            // licence string is sent.
            var result = await Access.Enable(
                config.LocalHostServiceMode,
                config.Dispatcher,
                _licenseService.LicenseInfo?.Data?.Raw ?? string.Empty,
                _passwordEncryptor.Decrypt(config.LocalHostPassword),
                config.QueryLocalUser,
                !config.UseDefaultCommutator,
                _localHost,
                status => CurrentStatus = status,
                CancellationToken.None);

            // Only a non-empty error is shown, both as status and as a dialog. On success the last
            // status set by the callback stays.
            if (!string.IsNullOrEmpty(result.Error))
            {
                CurrentStatus = result.Error;
                _dialogService.ShowNotification("Access", result.Error);
            }
        }
        finally
        {
            // Runs even when the operation throws, so the access button is never left disabled.
            _isAccessBusy = false;
            _enableAccessCommand.RaiseCanExecuteChanged();
        }
    }
}
