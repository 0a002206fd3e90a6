/*
 * Backs the Common Settings section. Properties read the config from the repository on each get
 * and write through Update, which saves it, reapplies the NLog global threshold from the
 * diagnostic level and announces every property as changed. A commutator address is checked by
 * constructing a Dispatcher. A reset rewrites the listed config fields from a fresh AppConfig, and
 * a full reset also removes stored sessions and hosts.
 */
using System.Windows;
using System.Windows.Input;
using GlavSoft.UI.WPF.MVVM;
using NLog;
using Prism.Commands;
using Prism.Mvvm;
using Torteza.Data;
using Torteza.Logging;
using Torteza.Persistence;
using Torteza.Services;
using Torteza.Src.Dialogs;

namespace Torteza.ViewModels.Settings;

/// <summary>
/// Diagnostic level, the commutator, and resetting the settings.
/// </summary>
public class CommonSettingsSectionViewModel : BindableBase, ISideSectionViewModel
{
    private readonly ISingleEntryRepository<AppConfig> _configRepository;
    private readonly ISessionService _sessionService;
    private readonly IRemoteHostRepository _remoteHostRepository;
    private readonly IRemoteHostService _remoteHostService;
    private string _commutatorError;

    public CommonSettingsSectionViewModel(ISingleEntryRepository<AppConfig> configRepository,
        ISessionService sessionService, IRemoteHostRepository remoteHostRepository,
        IRemoteHostService remoteHostService)
    {
        _configRepository = configRepository;
        _sessionService = sessionService;
        _remoteHostRepository = remoteHostRepository;
        _remoteHostService = remoteHostService;
        ResetCommand = new DelegateCommand(ShowResetDialog);
    }

    public string Title => "Common Settings";

    /// <summary>
    /// Fetched again on each access. Update reads it once, changes it and writes the same object
    /// back.
    /// </summary>
    private AppConfig Config => _configRepository.GetData();

    public IEnumerable<DiagnosticModeLevel> DiagnosticModeLevels { get; } = Enum.GetValues<DiagnosticModeLevel>();

    public DiagnosticModeLevel DiagnosticModeLevel
    {
        get => Config.DiagnosticModeLevel;
        set => Update(c => c.DiagnosticModeLevel = value);
    }

    /// <summary>
    /// Unticking keeps the commutator in use as the own one, so the own one is never left empty.
    /// </summary>
    public bool UseDefaultCommutator
    {
        get => Config.UseDefaultCommutator;
        set => Update(c =>
        {
            if (!value) c.Dispatcher = c.Dispatcher with { };
            c.UseDefaultCommutator = value;
        });
    }

    /// <summary>
    /// The commutator in use; an address typed here becomes the own one and is chosen, as -H does.
    /// </summary>
    public string Commutator
    {
        get => Config.Dispatcher.ToString();
        set
        {
            try
            {
                // Parsing happens before Update, so a UriFormatException leaves the stored config
                // untouched and only sets CommutatorError. Other exception types are not caught
                // here.
                var dispatcher = new Dispatcher(value);
                Update(c =>
                {
                    c.UseDefaultCommutator = false;
                    c.Dispatcher = dispatcher;
                });
                // A valid address clears any earlier error.
                CommutatorError = null;
            }
            catch (UriFormatException ex)
            {
                CommutatorError = ex.Message;
            }
        }
    }

    public string CommutatorError
    {
        get => _commutatorError;
        private set => SetProperty(ref _commutatorError, value);
    }

    public ICommand ResetCommand { get; }

    /// <summary>
    /// Puts every setting back to its default and, on a full reset, also forgets recent sessions
    /// and remote hosts. The licence data and the trial start are kept.
    /// </summary>
    public void ResetSettings(bool fullReset)
    {
        // A fresh AppConfig supplies the defaults. Only the fields assigned below are reset; the
        // rest of the stored config stays as it is.
        var defaults = new AppConfig();
        Update(c =>
        {
            c.LocalHostServiceMode = defaults.LocalHostServiceMode;
            c.UseDefaultCommutator = defaults.UseDefaultCommutator;
            c.Dispatcher = defaults.Dispatcher;
            c.ShowDebugInfo = defaults.ShowDebugInfo;
            c.LocalHostPassword = defaults.LocalHostPassword;
            c.QueryLocalUser = defaults.QueryLocalUser;
            c.DiagnosticModeLevel = defaults.DiagnosticModeLevel;
            c.LocalHostStartOnAppLoad = defaults.LocalHostStartOnAppLoad;
        });

        // A partial reset ends here, with sessions and hosts kept.
        if (!fullReset) return;
        _sessionService.RemoveAll();
        // Each host is removed through the service by its Id.
        foreach (var host in _remoteHostRepository.GetAll())
            _remoteHostService.RemoveHost(host.Id);
    }

    private void ShowResetDialog()
    {
        var dialog = new ResetSettingsDialog { Owner = Application.Current?.MainWindow };
        // ShowDialog returns a nullable bool, and only true starts a reset. A null
        // FullResetSelected counts as a partial reset.
        if (dialog.ShowDialog() == true)
            ResetSettings(dialog.FullResetSelected == true);
    }

    private void Update(Action<AppConfig> change)
    {
        var config = Config;
        change(config);
        _configRepository.UpdateData(config);
        // The threshold is recomputed after every change, not only after a diagnostic-level
        // change.
        LogManager.GlobalThreshold = LogLevelProvider.AppLevel(config.DiagnosticModeLevel);
        // An empty property name tells WPF that all properties changed, so every binding in this
        // section is refreshed.
        RaisePropertyChanged(string.Empty);
    }
}
