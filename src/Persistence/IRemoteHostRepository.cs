using System.Collections.Generic;
using Torteza.Data;

namespace Torteza.Persistence;

public interface IRemoteHostRepository
{
    IEnumerable<RemoteHost> GetAll();
    RemoteHost GetHost(string address, uint? connectionId);
    int CreateHost(RemoteHost remoteHost);
    void UpdateHost(int id, RemoteHost remoteHost);
    void RemoveHost(int hostId);
}
