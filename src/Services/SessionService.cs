/*
 * Keeps an in-memory list of recent remote host sessions, loaded from the repository once at
 * construction, in step with the persisted store, and opens remote screen tabs. RunSession finds a
 * session by connection id or builds a new one, then passes it to UpdateSession, which merges it
 * into the list or adds it at the front, upserts it and raises RecentSessionListChanged. The
 * remove methods delete from the repository first, then from the list, then raise the same event.
 * Lookups match on RemoteHost.ConnectionId, so sessions without a host are never found.
 */
using NLog;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using Torteza.Data;
using Torteza.License;
using Torteza.Models;
using Torteza.Persistence;
using Torteza.Views;

namespace Torteza.Services;

public class SessionService : ISessionService
{
    private static readonly ILogger Logger =  LogManager.GetLogger(nameof(SessionService));
    /// <summary>
    /// Bounds only the initial load; later AddFirst calls in UpdateSession are not limited by it.
    /// </summary>
    private const int LastUniqSessionCount = 50;

    private readonly ISessionsRepository _sessionsRepository;
    private readonly IRegionManager _regionManager;

    /// <summary>
    /// New sessions go to the front, but readers sort by Connected, so list order does not decide
    /// what GetRecentSessions returns.
    /// </summary>
    private readonly LinkedList<RemoteHostSession> _recentSessions;
    private readonly ISingleEntryRepository<AppConfig> _appConfigRepo;

    public bool TrialExpired { get; } = false;

    public SessionService(
        ISessionsRepository repository,
        IRegionManager regionManager,
        ILicenseService licenseService,
        ISingleEntryRepository<AppConfig> appConigRepo
        )
    {
        _sessionsRepository = repository;
        _regionManager = regionManager;

        var sessions = repository.GetLastNUniqSessions(LastUniqSessionCount);

        _recentSessions = new LinkedList<RemoteHostSession>(sessions);

        _appConfigRepo = appConigRepo;

        // Read once here; when the license is restricted, every RunSession call returns without
        // doing anything.
        TrialExpired = licenseService.LicenseInfo.IsRestricted;
    }

    public int RemoteScreenTabsCount()
    {
        var region = _regionManager.Regions["ShellTabs"];
        // A region that resolves to null counts as zero open tabs.
        return region?.Views.OfType<RemoteScreenView>().Count() ?? 0;
    }

    public void RunSession(RunSessionRequest request)
    {
        if (TrialExpired)
            return;

        var session = GetSession(request);

        if (session == null)
        {
            var remoteHost = new RemoteHost{ Password = request.Password, ConnectionId = request.RemoteHostConnectionId, RemoteDesktopName = request.DisplayName };
            session = new RemoteHostSession{ RemoteHost = remoteHost, Created = DateTime.Now, Connected = DateTime.Now };
        }
        // A known host takes the password of the request; without one the saved password stays.
        else if (request.Password != null && session.RemoteHost != null)
        {
            session.RemoteHost.Password = request.Password;
        }

        // For a known host this is the same object found by GetSession, so UpdateSession merges it
        // with itself and refreshes Connected.
        UpdateSession(session);

        // Runs even if UpdateSession failed, because that method logs and swallows its exceptions.
        _regionManager.RequestNavigate("ShellTabs", "RemoteScreen", new NavigationParameters {{ "RunRequest", request }});
    }

    public void RemoveSessions(ICollection<RemoteHostSession> sessions)
    {
        _sessionsRepository.RemoveSessions(sessions);
        foreach (var session in sessions)
        {
            _recentSessions.Remove(session);
        }

        RecentSessionListChanged?.Invoke();
    }

    public void RemoveAll()
    {
        _sessionsRepository.RemoveAll();
        _recentSessions.Clear();

        RecentSessionListChanged?.Invoke();
    }

    public ICollection<SessionModel> GetRecentSessions(int count)
    {
        var validSessions = _recentSessions.Where(s => s.RemoteHost != null);

        // Sorting before Take yields the count most recently connected sessions; a count of 0
        // gives an empty list.
        return validSessions
            .OrderByDescending(s => s.Connected)
            .Select(s => { return new SessionModel(this, s, _appConfigRepo); })
            .Take(count)
            .ToList();
    }

    public RemoteHostSession? GetSession(RunSessionRequest request)
    {
        return _recentSessions.FirstOrDefault(s => s.RemoteHost?.ConnectionId == request.RemoteHostConnectionId);
    }

    public RemoteHostSession? GetSession(uint connectionId)
    {
        return _recentSessions.FirstOrDefault(s => s.RemoteHost?.ConnectionId == connectionId);
    }

    public void UpdateSession(RemoteHostSession session)
    {
        try
        {
            // The incoming session must have a host: a null RemoteHost throws here and ends up in
            // the catch below.
            var existedSession = _recentSessions.FirstOrDefault(s => s.RemoteHost != null && s.RemoteHost.ConnectionId == session.RemoteHost!.ConnectionId);

            if (existedSession != null)
            {
                // When a different object with the same id arrives, the stored one takes its
                // password and the incoming one inherits the stored desktop name if its own is
                // empty.
                existedSession.RemoteHost!.Password = session.RemoteHost?.Password;
                if (string.IsNullOrEmpty(session.RemoteHost?.RemoteDesktopName))
                {
                    session.RemoteHost!.RemoteDesktopName = existedSession.RemoteHost!.RemoteDesktopName;
                }

                existedSession.Connected = DateTime.Now;
            }
            else
            {
                _recentSessions.AddFirst(session);
            }

            // The argument is what gets persisted, not existedSession, so the stored list and
            // repository can hold different objects for one host.
            _sessionsRepository.UpsertSession(session);

            RecentSessionListChanged?.Invoke();
        }
        catch (Exception ex)
        {
            // Callers get no signal of failure; the list may already have changed before the
            // exception.
            Logger.Error(ex, "Error UpdateSession : " + ex.Message);
        }
    }

    /// <summary>
    /// Carries no data; subscribers are expected to reread through GetRecentSessions.
    /// </summary>
    public Action? RecentSessionListChanged { get; set; }

    private RemoteHost GetSessionHost(RunSessionRequest request)
    {
        var remoteHost = new RemoteHost
        {
            Alias = request.DisplayName,
            Address = "",
            ConnectionId = request.RemoteHostConnectionId,
            Password = request.Password
        };

        return remoteHost;
    }

    public void SetRemoteDesktopName(string desktopName, uint connectionId)
    {
        var existingSession = GetSession(connectionId);

        // Unknown connection ids and sessions without a host are ignored silently.
        if (existingSession is { RemoteHost: not null })
        {
            existingSession.RemoteHost.RemoteDesktopName = desktopName;
            existingSession.Connected = DateTime.Now;
            UpdateSession(existingSession);
        }
    }

    public void SetAlias(string alias, uint connectionId)
    {
        var existingSession = GetSession(connectionId);

        // An unchanged alias skips the repository write and the change event.
        if (existingSession is { RemoteHost: not null } && alias != existingSession.RemoteHost.Alias)
        {
            existingSession.RemoteHost.Alias = alias;
            UpdateSession(existingSession);
        }
    }
}
