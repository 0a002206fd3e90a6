using System.Threading;
using System.Threading.Tasks;
using NLog;
using Torteza.Data;
using Torteza.Extensions;
using Torteza.Models;

namespace Torteza.Services.LocalHostControl;

/// <summary>
/// Grants or withdraws access to this computer: starts or stops the agent in the chosen mode and
/// links it to the commutator.
/// </summary>
public static class Access
{
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(Access));
    private const int StartTimeout = 10000;
    private const int PipeTimeout = 10000;
    private const int PipePollStep = 100;

    public static async Task<ConnectResult> Enable(bool serviceMode, Dispatcher dispatcher, string licenseData,
        string password, bool queryLocalUser, bool startCommunicator, ILocalHost host, Action<string> progress,
        CancellationToken token)
    {
        try
        {
            progress("Starting the local host...");
            if (!await host.ConnectionService.StartLocalHostAsync(serviceMode, StartTimeout))
                return ConnectResult.ErrorResult("The local host could not be started.");

            progress("Connecting to the local host...");
            for (var waited = 0; !host.ConnectionService.IsConnected(serviceMode); waited += PipePollStep)
            {
                if (waited >= PipeTimeout) return ConnectResult.ErrorResult("The local host does not answer.");
                await Task.Delay(PipePollStep, token);
            }

            progress("Configuring the local host...");
            var configurator = serviceMode ? host.ServiceConfigurator : host.ApplicationConfigurator;
            configurator.SetLogLevel(host.LogLevel);
            if (!string.IsNullOrEmpty(password)) configurator.SetPrimaryPassword(password);
            configurator.SetQueryLocalUser(queryLocalUser);
            if (startCommunicator)
                configurator.SetRtcConfig(new SignalServerConnectionConfig { Url = dispatcher.Address, License = licenseData });

            token.ThrowIfCancellationRequested();
            progress("Connecting to the commutator...");
            var error = await host.ConnectionService.RunConnectionAsync(
                new RunLocalHostConnectionRequest(serviceMode, dispatcher) { License = licenseData });
            if (!string.IsNullOrEmpty(error)) return ConnectResult.ErrorResult(error);

            progress("Access enabled");
            return ConnectResult.SuccessResult();
        }
        catch (OperationCanceledException)
        {
            return ConnectResult.ErrorResult("Enabling access was cancelled.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Enable access error");
            return ConnectResult.ErrorResult(ex.Message);
        }
    }

    /// <summary>
    /// With the pipe down, stopping the connection already stops the agent. A connected agent is
    /// stopped even when it refuses to close its commutator link.
    /// </summary>
    public static async Task Disable(bool serviceMode, ILocalHost host)
    {
        try
        {
            var connected = host.ConnectionService.IsConnected(serviceMode);
            try
            {
                await host.ConnectionService.StopConnectionAsync(serviceMode);
            }
            finally
            {
                if (connected) await host.ConnectionService.StopLocalHostAsync(serviceMode, false);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Disable access error");
        }
    }
}
