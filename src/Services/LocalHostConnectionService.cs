/*
 * Drives the local agent's link to a dispatcher through a control gate and an agent service.
 * RunConnectionAsync first polls the main gate for a live connection ID and connects only when
 * none is reported, falling back to the first history entry's ID. ConnectToDispatcher sends the
 * connection request over the main gate when that gate is connected, then polls the gate for the
 * requested mode until it reports connected or the timeout passes. The start and stop calls use
 * gate commands while the gate is connected and process-level service calls otherwise. All waiting
 * goes through TimeoutAsync, which polls a condition every 100 ms.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Torteza.Data;
using Torteza.License;
using Torteza.Models;
using Torteza.Services.LocalHostControl;

namespace Torteza.Services
{
    public class LocalHostConnectionService : ILocalHostConnectionService
    {
        private static readonly ILogger Logger = LogManager.GetLogger(nameof(LocalHostConnectionService));

        private readonly ILocalHostService _localHostService;
        private readonly ILocalHostGate _localHostGate;

        /// <summary>
        /// Poll timeouts in milliseconds; the number in each name is the count of seconds.
        /// </summary>
        private const int Timeout1 = 1000;
        private const int Timeout3 = 3000;
        private const int Timeout10 = 10000;
        private const int Timeout30 = 30000;

        public LocalHostConnectionService(ILocalHostService localHostService, ILocalHostGate localHostGate)
        {
            _localHostGate = localHostGate;
            _localHostService = localHostService;
        }

        /// <summary>
        /// Returns an empty string when the gate already reports a connection ID, in which case no
        /// new connection is made, or when ConnectToDispatcher succeeds; otherwise it returns
        /// ConnectToDispatcher's error text.
        /// </summary>
        public async Task<string> RunConnectionAsync(RunLocalHostConnectionRequest request)
        {
            Logger.Info($"Running connection. Service mode: {request.ServiceMode}. Dispatcher: {request.Dispatcher}");

            Logger.Info("Getting current connection ID from pipe");
            var token = "";
            var license = request.License;
            // Waits up to one second for the main gate's first dispatcher entry to carry an ID; 0
            // means none arrived.
            var connectionId = await GetConnectionId(Timeout1);

            Logger.Info($"Current connection ID from pipe: { connectionId }");

            if (connectionId == 0)
            {
                Logger.Info("Getting last history connection ID");
                // With no live ID, the first history entry's ID is reused, and 0 is passed through
                // when the history is empty.
                connectionId = GetLastHistoryConnectionId();
                Logger.Info($"Last history connection ID: {connectionId}");

                if (connectionId == 0)
                    token = "";

                // Waits up to 30 seconds for the gate to report connected.
                return await ConnectToDispatcher(request.ServiceMode, request.Dispatcher, connectionId, token, license, Timeout30);
            }

            return string.Empty;
        }

        /// <summary>
        /// Closes only the dispatcher link when this mode's gate is connected; without a gate
        /// connection it stops the agent itself, keeping the 1.5 s settle delay because onExit is
        /// false.
        /// </summary>
        public async Task StopConnectionAsync(bool serviceMode)
        {
            if (_localHostGate.GetGate(serviceMode).IsConected())
                _localHostGate.GetGate(serviceMode).CloseDispatcherConnection();
            else
                await StopLocalHostAsync(serviceMode, false);
        }

        /// <summary>
        /// Service mode always uninstalls the service, whatever the gate state, and returns that
        /// result; application mode asks the connected gate to shut the agent down, or else stops
        /// the process, and then returns true either way.
        /// </summary>
        public async Task<bool> StopLocalHostAsync(bool serviceMode, bool onExit)
        {
            if (serviceMode)
                return await _localHostService.UninstallService(Timeout3, onExit);

            if (_localHostGate.GetGate(serviceMode).IsConected())
                _localHostGate.GetGate(serviceMode).ShutdownTightVnc();
            else
                await _localHostService.StopLocalHostAsync(serviceMode, Timeout3, onExit);

            return true;
        }

        public async Task KillLocalHostProcess() => await _localHostService.KillLocalHostProcess();

        public async Task<uint> GetConnectionId(int timeOut = 0)
        {
            try
            {
                // The null-conditional chain yields null when any link or the list entry is
                // missing, and the code below treats that as not yet ready.
                uint? id = _localHostGate.MainGate.ServerInfo?.DispatcherInfos?.FirstOrDefault()?.ConnectionId;

                // The lambda writes back to id, so the last value seen by the poll is the one
                // returned; with timeOut 0 TimeoutAsync returns at once and a missing ID becomes
                // 0.
                if (id == null)
                    await TimeoutAsync(() => { id = _localHostGate.MainGate.ServerInfo?.DispatcherInfos?.FirstOrDefault()?.ConnectionId; return id != null; }, timeOut, nameof(GetConnectionId));

                return id == null ? 0 : id.Value;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Error getting connection id from pipe");
                throw;
            }
        }

        public uint GetLastHistoryConnectionId()
        {
            try
            {
                // Returns the ID of the first history item; a null list and an empty list both
                // give 0, the same value RunConnectionAsync treats as no connection.
                var ll = _localHostGate.MainGate.ConnectionHistoryItems;
                if (ll == null || ll.Count == 0)
                {
                    Logger.Debug("LastConnectionHistory list null or empty");
                    return 0;
                }
                return ll.First().id;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Error getting history connection id from pipe");
                throw;
            }
        }

        public bool IsConnected(bool forService)
        {
            try
            {
                // Gate errors are logged and rethrown, so StartLocalHostAsync and the polling in
                // ConnectToDispatcher both see them.
                return _localHostGate.GetGate(forService).IsConected();
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Error getting connected status from pipe");
                throw;
            }
        }

        public async Task<bool> StartLocalHostAsync(bool serviceMode, int timeout)
        {
            Logger.Info("Starting localhost...");

            // Treats an already connected gate as a started agent and returns true without calling
            // the service.
            if (IsConnected(serviceMode))
            {
                Logger.Warn("Localhost gate already connected");
                return true;
            }

            try
            {
                return await _localHostService.StartLocalHostAsync(serviceMode, timeout);
            }
            catch(System.Exception ex)
            {
                Logger.Error(ex, "Error StartLocalHostAsync");
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string on success and also when the wait times out, because
        /// TimeoutAsync only logs a timeout; on failure it returns the gate's LastError text or the
        /// exception message.
        /// </summary>
        public async Task<string> ConnectToDispatcher(bool serviceMode, Dispatcher dispatcher, uint connectionId, string token, string license, int timeout, CancellationToken? cancellation = null)
        {
            Logger.Info($"Try connect to commutator, url: {dispatcher.Address}, id: {connectionId}, " +
                $"token supplied: {!string.IsNullOrEmpty(token)}, license: {LicenseLogFormatter.JsonPart(license)}");

            try
            {
                // A trailing slash is appended to the dispatcher address before it goes to the
                // gate.
                var signalSerever = dispatcher.Address + "/";

                // The request is sent only over the main gate; if that gate is not connected, the
                // method goes straight to waiting on the mode gate.
                if (_localHostGate.MainGate.IsConected())
                {
                    Logger.Info("Try connect to commutator using pipe control");
                    _localHostGate.MainGate.MakeTcpDispatcherConnection(signalSerever, license, token, connectionId);
                    // LastError is read right after the call, and an empty string there is taken
                    // as acceptance of the request.
                    var err = _localHostGate.MainGate.LastError;
                    if (err != string.Empty)
                    {
                        Logger.Error($"ConnectToDispatcher : can't connect: {err}");
                        return err;
                    }
                }

                Logger.Info($"Wait for localHost gate connected state. Timeout: {timeout}");
                // Polls the gate chosen by serviceMode, which may differ from MainGate, until it
                // is connected, the wait is cancelled or the timeout passes.
                await TimeoutAsync(() => IsConnected(serviceMode), timeout, nameof(ConnectToDispatcher), cancellation);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Error StartLocalHostAsync");
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Never throws and never reports whether the condition became true, so callers recheck the
        /// state themselves. A timeout of 0 or less skips waiting entirely, even when the condition
        /// is false.
        /// </summary>
        private async Task TimeoutAsync(System.Func<bool> timeoutCondition, int timeout = 0, string logmessage = null, CancellationToken? cancellation = null)
        {
            if (timeout <= 0)
                return;

            bool wasTimeout = false;
            try
            {
                await Task.Run(() =>
                {
                    // The counter advances by 100 per pass to match the 100 ms delay, so with a
                    // timeout of 1000 the condition is checked up to 11 times (i = 0 through 1000)
                    // before wasTimeout is set.
                    for (int i = 0; !timeoutCondition(); i += 100)
                    {
                        if (i >= timeout)
                        {
                            wasTimeout = true;
                            return;
                        }

                        // Cancellation ends the wait quietly without setting wasTimeout.
                        if (cancellation?.IsCancellationRequested == true)
                        {
                            Logger.Info($"{nameof(TimeoutAsync)}: {logmessage}: canceled");
                            return;
                        }

                        // Blocks the pool thread started by Task.Run instead of awaiting, which
                        // keeps the loop synchronous inside the lambda.
                        Task.Delay(100).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                });
            }
            catch (System.Exception ex)
            {
                // Exceptions thrown by the condition, such as gate errors rethrown by IsConnected,
                // are logged and swallowed here.
                Logger.Error(ex, "TimeoutAsync error");
            }

            if (wasTimeout)
                Logger.Info($"{nameof(TimeoutAsync)}: {logmessage}: timeout exceeded: {timeout}");
        }
    }
}
