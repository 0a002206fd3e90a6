using System.Collections.Generic;
using LiteDB;
using Torteza.Data;

namespace Torteza.Persistence;

/// <summary>
/// Remote hosts in their own LiteDB collection; each call opens and releases the database.
/// </summary>
public class RemoteHostRepository : IRemoteHostRepository
{
    public IEnumerable<RemoteHost> GetAll()
    {
        using LiteDatabase db = DbProvider.Get();
        return db.GetCollection<RemoteHost>().FindAll().ToList();
    }

    public RemoteHost GetHost(string address, uint? connectionId)
    {
        using LiteDatabase db = DbProvider.Get();
        return db.GetCollection<RemoteHost>()
            .FindOne(h => h.Address == address && h.ConnectionId == connectionId);
    }

    /// <summary>
    /// LiteDB assigns the id on insert and writes it back into remoteHost.
    /// </summary>
    public int CreateHost(RemoteHost remoteHost)
    {
        using LiteDatabase db = DbProvider.Get();
        return db.GetCollection<RemoteHost>().Insert(remoteHost).AsInt32;
    }

    public void UpdateHost(int id, RemoteHost remoteHost)
    {
        using LiteDatabase db = DbProvider.Get();
        db.GetCollection<RemoteHost>().Upsert(id, remoteHost);
    }

    public void RemoveHost(int hostId)
    {
        using LiteDatabase db = DbProvider.Get();
        db.GetCollection<RemoteHost>().Delete(hostId);
    }
}
