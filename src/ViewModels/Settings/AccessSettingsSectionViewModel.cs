using GlavSoft.UI.WPF.MVVM;
using Prism.Mvvm;
using Torteza.Data;
using Torteza.Persistence;
using Torteza.Services;

namespace Torteza.ViewModels.Settings;

/// <summary>
/// Whether the local user is asked before a connection is accepted.
/// </summary>
public class AccessSettingsSectionViewModel : BindableBase, ISideSectionViewModel
{
    private readonly ISingleEntryRepository<AppConfig> _configRepository;
    private readonly ILocalHost _localHost;

    public AccessSettingsSectionViewModel(ISingleEntryRepository<AppConfig> configRepository, ILocalHost localHost)
    {
        _configRepository = configRepository;
        _localHost = localHost;
    }

    public string Title => "Access Settings";

    /// <summary>
    /// Stored for the next enable, and sent to the agent at once when it is running.
    /// </summary>
    public bool QueryLocalUser
    {
        get => _configRepository.GetData().QueryLocalUser;
        set
        {
            var config = _configRepository.GetData();
            config.QueryLocalUser = value;
            _configRepository.UpdateData(config);
            if (_localHost.ConnectionService.IsConnected(config.LocalHostServiceMode))
                _localHost.Configurator.SetQueryLocalUser(value);
            RaisePropertyChanged();
        }
    }
}
