/*
 * Stores RemoteHostSession records in a LiteDB collection and matches an incoming session to a
 * stored one by RemoteHost.ConnectionId. Passwords go through the injected encryptor when saved
 * and when read back. Each method opens and disposes its own database through DbProvider.
 * AddSession keeps the stored record and refreshes only its times and password. UpsertSession
 * writes a copy of the incoming session but keeps the stored Created. Both copy the saved Id back
 * onto the caller's session.
 */
using LiteDB;
using NLog;
using RemoteCore.Viewer.Core.Loggers;
using System.Collections.Generic;
using System.Linq;
using Torteza.Data;
using Torteza.Encryption;

namespace Torteza.Persistence;

public class SessionsRepository : ISessionsRepository
{
    private readonly IPasswordEncryptor _passwordEncrypter;

    public SessionsRepository(IPasswordEncryptor passwordEncryptor)
    {
        _passwordEncrypter = passwordEncryptor;
    }

    public bool AddSession(RemoteHostSession session)
    {
        using (LiteDatabase db = DbProvider.Get())
        {
            var col = db.GetCollection<RemoteHostSession>();
            var curSession = col.FindOne(s => s.RemoteHost.ConnectionId == session.RemoteHost.ConnectionId);
            
            // Reusing the stored record keeps all its other fields. When the incoming password is
            // null, the stored encrypted password stays as well.
            var newSession = curSession == null ? session.Clone() : curSession;
            if (curSession != null)
            {
                newSession.Created = session.Created;
                newSession.Connected = session.Connected;
            }
            
            if (session.RemoteHost.Password is not null)
            {
                try
                {
                    newSession.RemoteHost.Password = _passwordEncrypter.Encrypt(session.RemoteHost.Password);
                }
                catch
                {
                    // If encryption fails, a new record is saved without a password, while an
                    // existing record keeps the password it had.
                    if (curSession == null)
                    {
                        newSession.RemoteHost.Password = null;
                    }
                }
            }
            
            // LiteDB's Upsert returns true when it inserts, so the result is true only for a
            // ConnectionId not stored before.
            bool result = col.Upsert(newSession);
            session.Id = newSession.Id;
            return result;
        }
    }

    public void UpsertSession(RemoteHostSession session)
    {
        using (LiteDatabase db = DbProvider.Get())
        {
            var col = db.GetCollection<RemoteHostSession>();
            var curSession = col.FindOne(s => s.RemoteHost.ConnectionId == session.RemoteHost.ConnectionId);

            var newSession = session.Clone();
            
            if (curSession is not null)
            {
                newSession.Created = curSession.Created;
            }
            
            // A password that is null or fails to encrypt is saved as null, which drops any
            // password the stored record held.
            var pass = session.RemoteHost.Password;
            if (pass is not null)
            {
                try
                {
                    newSession.RemoteHost.Password = _passwordEncrypter.Encrypt(pass);
                } 
                catch
                {
                    newSession.RemoteHost.Password = null;
                }
            }
            else
            {
                newSession.RemoteHost.Password = null;   
            }

            bool result = col.Upsert(newSession);
            session.Id = newSession.Id;
        }
    }

    public ICollection<RemoteHostSession> GetLastNUniqSessions(int sessionCount)
    {
        var result = new List<RemoteHostSession>();
        
        try
        {
            using (LiteDatabase db = DbProvider.Get())
            {
                var col = db.GetCollection<RemoteHostSession>();
                col.EnsureIndex(x => x.Connected);
                // Sorting newest first before grouping makes each group's first element the latest
                // session for its ConnectionId, and the groups come in the order of their latest
                // sessions. For example, A at 3, B at 2 and A at 1 group as A[3,1] and B[2], so
                // Take(1) returns A at 3. Sessions with no RemoteHost share one null group. A
                // count of zero or less gives an empty list.
                result = col.FindAll()
                    .OrderByDescending(s => s.Connected)
                    .GroupBy(p => p.RemoteHost?.ConnectionId)
                    .Select(s => s.FirstOrDefault())
                    .Take(sessionCount)
                    .ToList();
                
                // A password that fails to decrypt stays encrypted in the returned session.
                result.ForEach(s =>
                {
                    try
                    {
                        var pass = s?.RemoteHost?.Password;
                        if (s is not null && pass is not null)
                        {
                            s.RemoteHost.Password = _passwordEncrypter.Decrypt(pass);
                        }
                    }
                    catch(Exception)
                    {
                    }
                });
            }
        }
        catch(Exception)
        {
            
        }

        return result;
    }

    public void RemoveSessions(ICollection<RemoteHostSession> sessions)
    {
        using (LiteDatabase db = DbProvider.Get())
        {
            var col = db.GetCollection<RemoteHostSession>();
            foreach (var session in sessions)
            {
                var id = session.RemoteHost.ConnectionId;
                // Only the first record with this ConnectionId is deleted. With no match,
                // curSession is null and the Id access throws, while earlier deletions stay done.
                var curSession = col.FindOne(s => s.RemoteHost.ConnectionId == id );
                col.Delete(curSession.Id);
            }
        }
    }

    public void RemoveAll()
    {
        using (LiteDatabase db = DbProvider.Get())
        {
            var col = db.GetCollection<RemoteHostSession>();
            col.DeleteAll();
        }
    }
}
