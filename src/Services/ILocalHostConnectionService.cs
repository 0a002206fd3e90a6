using System.Threading.Tasks;
using Torteza.Models;

namespace Torteza.Services;

public interface ILocalHostConnectionService
{
    Task<string> RunConnectionAsync(RunLocalHostConnectionRequest request);
    Task StopConnectionAsync(bool serviceMode);
    Task<bool> StopLocalHostAsync(bool serviceMode, bool onExit);
    bool IsConnected(bool forService);
    Task<bool> StartLocalHostAsync(bool serviceMode, int timeout);
}
