/*
 * Gathers the local host's control parts behind one interface: a gate chosen from the stored
 * service mode, a service, a connection service that uses both, and one configurator for each of
 * the two gates. Events from both the application gate and the service gate are raised again as
 * this object's own events, so subscribers hear changes from either gate, whichever one is main.
 * Info, Config and the history list are read from MainGate on each access, so they follow
 * whichever gate is main at that moment.
 */
using NLog;
using System;
using System.Collections.Generic;
using Torteza.Data;
using Torteza.Logging;
using Torteza.Persistence;


namespace Torteza.Services.LocalHostControl
{
    class LocalHost : ILocalHost
    {
        private ISingleEntryRepository<AppConfig> _appConfig;
        private ILocalHostGate _localHostGate;
        private ILocalHostService _localHostService;
        private ILocalHostConfigurator _applicatonConfigurator;
        private ILocalHostConfigurator _serviceConfigurator;
        private ILocalHostConnectionService _localHostConnectionService;

        private static readonly ILogger Logger = LogManager.GetLogger(nameof(LocalHost));

        public event Action<ServerInfo> ServerInfoChanged;
        public event Action<LocalHostConfig> ServerConfigChanged;
        public event Action<List<ConnectionHistoryItem>> ConnectionHistoryChanged;

        ILogLevelProvider _logLevelProvider;

        public LocalHost(ISingleEntryRepository<AppConfig> appConfig, ILogLevelProvider logLevelProvider)
        {            
            _appConfig = appConfig;
            _logLevelProvider = logLevelProvider;
            // The service mode stored at start picks the gate only while neither pipe is connected;
            // otherwise MainGate is the connected one, so a later change of mode is followed.
            _localHostGate = new LocalHostGate(_appConfig.GetData().LocalHostServiceMode);                           
            
            _localHostService = new LocalHostService();
            // The application and service configurators are bound to fixed gates; Configurator is
            // the one of whichever gate MainGate points at.
            _applicatonConfigurator = new LocalHostConfigurator(_localHostGate.GetGate(false));
            _serviceConfigurator = new LocalHostConfigurator(_localHostGate.GetGate(true));
            _localHostConnectionService = new LocalHostConnectionService(_localHostService, _localHostGate);

            // Handlers are attached once, here, to the gates that GetGate returns. Each lambda
            // reads the public event when it is raised, so subscribers added later still get the
            // forwarded calls.
            _localHostGate.GetGate(false).ServerConfigChanged += c => { ServerConfigChanged?.Invoke(c); };
            _localHostGate.GetGate(false).ServerInfoChanged += i => { ServerInfoChanged?.Invoke(i); };
            _localHostGate.GetGate(false).ConnectionHistoryChanged += h => { ConnectionHistoryChanged?.Invoke(h); };

            _localHostGate.GetGate(true).ServerConfigChanged += c => { ServerConfigChanged?.Invoke(c); };
            _localHostGate.GetGate(true).ServerInfoChanged += i => { ServerInfoChanged?.Invoke(i); };
            _localHostGate.GetGate(true).ConnectionHistoryChanged += h => { ConnectionHistoryChanged?.Invoke(h); };            
        }

        public ILocalHostService Service => _localHostService;
        public ILocalHostGate Control => _localHostGate;
        /// <summary>
        /// MainGate is compared by reference with the service gate. Any other main gate, including
        /// the application one, selects the application configurator.
        /// </summary>
        public ILocalHostConfigurator Configurator =>
            _localHostGate.MainGate == _localHostGate.GetGate(true) ? _serviceConfigurator : _applicatonConfigurator;
        public ILocalHostConfigurator ApplicationConfigurator => _applicatonConfigurator;
        public ILocalHostConfigurator ServiceConfigurator => _serviceConfigurator;
        public ILocalHostConnectionService ConnectionService => _localHostConnectionService;
        public ServerInfo Info =>  _localHostGate.MainGate.ServerInfo;
        public LocalHostConfig? Config => _localHostGate.MainGate.GetServerConfig();        
        public List<ConnectionHistoryItem> ConnectionHistoryItems =>  _localHostGate.MainGate.ConnectionHistoryItems;
        /// <summary>
        /// The level is asked of the provider on every read and is not cached here.
        /// </summary>
        public int LogLevel => _logLevelProvider.GetAgentLevel();
    }
}
