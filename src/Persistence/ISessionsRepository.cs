using System.Collections.Generic;
using Torteza.Data;

namespace Torteza.Persistence;

public interface ISessionsRepository
{
    bool AddSession(RemoteHostSession session);
    void UpsertSession(RemoteHostSession session);
    ICollection<RemoteHostSession> GetLastNUniqSessions(int sessionCount);
    void RemoveSessions(ICollection<RemoteHostSession> sessions);
    void RemoveAll();
}
