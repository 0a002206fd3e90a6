using System.Collections.Generic;
using Torteza.Data;
using Torteza.Services.LocalHostControl;

namespace Torteza.Services;

/// <summary>
/// The agent on this computer: its process or service, its control pipe and its configuration.
/// </summary>
public interface ILocalHost
{
    event Action<ServerInfo> ServerInfoChanged;
    event Action<LocalHostConfig> ServerConfigChanged;
    event Action<List<ConnectionHistoryItem>> ConnectionHistoryChanged;

    ILocalHostService Service { get; }
    ILocalHostConfigurator Configurator { get; }
    ILocalHostConfigurator ApplicationConfigurator { get; }
    ILocalHostConfigurator ServiceConfigurator { get; }
    ILocalHostConnectionService ConnectionService { get; }
    ServerInfo Info { get; }
    LocalHostConfig? Config { get; }
    int LogLevel { get; }
}
