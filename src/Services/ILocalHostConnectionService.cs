using System.Threading;
using System.Threading.Tasks;
using Torteza.Data;
using Torteza.Models;

namespace Torteza.Services;

public interface ILocalHostConnectionService
{
    Task<string> RunConnectionAsync(RunLocalHostConnectionRequest request);
    Task StopConnectionAsync(bool serviceMode);
    Task<bool> StopLocalHostAsync(bool serviceMode, bool onExit);
    Task KillLocalHostProcess();
    Task<uint> GetConnectionId(int timeOut = 0);
    uint GetLastHistoryConnectionId();
    bool IsConnected(bool forService);
    Task<bool> StartLocalHostAsync(bool serviceMode, int timeout);
    Task<string> ConnectToDispatcher(bool serviceMode, Dispatcher dispatcher, uint connectionId, string token,
        string license, int timeout, CancellationToken? cancellation = null);
}
