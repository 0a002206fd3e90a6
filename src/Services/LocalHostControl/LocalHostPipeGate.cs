using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using Torteza.Data;

namespace Torteza.Services.LocalHostControl;

/// <summary>
/// Keeps a connection to the agent's control pipe: connects when the pipe is there, connects again
/// after the agent restarts, and polls what the agent reports, raising an event when it changes.
/// Without a reachable pipe the gate reads as not connected, with no server info or history.
/// </summary>
public class LocalHostPipeGate
{
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(LocalHostPipeGate));
    private const int PollInterval = 1000;

    private readonly bool _forService;
    private readonly Timer _timer;
    private PipeServerControl _pipe;
    private string _serverInfoJson;
    private string _historyJson;
    private string _configJson;

    public LocalHostPipeGate(bool forService)
    {
        _forService = forService;
        _timer = new Timer(_ => Poll(), null, 0, Timeout.Infinite);
    }

    public event Action<ServerInfo> ServerInfoChanged;
    public event Action<LocalHostConfig> ServerConfigChanged;
    public event Action<List<ConnectionHistoryItem>> ConnectionHistoryChanged;

    public ServerInfo ServerInfo { get; private set; }
    public List<ConnectionHistoryItem> ConnectionHistoryItems { get; private set; }
    public string LastError => _pipe?.LastError ?? string.Empty;

    public bool IsConected() => _pipe?.IsConnected == true;

    public void CloseDispatcherConnection() => Pipe().CloseDispatcherConnection();

    public void ShutdownTightVnc() => Pipe().ShutdownTightVnc();

    public void MakeTcpDispatcherConnection(string server, string license, string token, uint connectionId) =>
        Pipe().MakeDispatcherConnection(server, license, token, connectionId);

    public void SetServerConfig(string config) => Pipe().SetServerConfig(config);

    public LocalHostConfig? GetServerConfig()
    {
        try
        {
            return IsConected() ? JsonConvert.DeserializeObject<LocalHostConfig?>(_pipe.GetServerConfig()) : null;
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "Can't read the local host config");
            return null;
        }
    }

    private PipeServerControl Pipe() =>
        IsConected() ? _pipe : throw new InvalidOperationException("The local host is not connected");

    private void Poll()
    {
        try
        {
            if (!IsConected())
            {
                _pipe = null;
                _serverInfoJson = _historyJson = _configJson = null;
                if (ServerInfo != null || ConnectionHistoryItems != null)
                {
                    ServerInfo = null;
                    ConnectionHistoryItems = null;
                    ServerInfoChanged?.Invoke(null);
                    ConnectionHistoryChanged?.Invoke(null);
                }
                _pipe = new PipeServerControl(_forService);
            }

            var pipe = _pipe;
            if (Changed(ref _serverInfoJson, pipe.GetServerInfo()))
            {
                ServerInfo = JsonConvert.DeserializeObject<ServerInfo>(_serverInfoJson);
                ServerInfoChanged?.Invoke(ServerInfo);
            }

            if (Changed(ref _historyJson, pipe.GetConnectionHistory()))
            {
                ConnectionHistoryItems = JsonConvert.DeserializeObject<List<ConnectionHistoryItem>>(_historyJson);
                ConnectionHistoryChanged?.Invoke(ConnectionHistoryItems);
            }

            if (Changed(ref _configJson, pipe.GetServerConfig()))
                ServerConfigChanged?.Invoke(JsonConvert.DeserializeObject<LocalHostConfig>(_configJson));
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, $"Local host {(_forService ? "service" : "application")} pipe is not available");
        }
        finally
        {
            _timer.Change(PollInterval, Timeout.Infinite);
        }
    }

    private static bool Changed(ref string last, string current)
    {
        if (current == last) return false;
        last = current;
        return true;
    }
}
