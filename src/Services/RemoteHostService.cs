/*
 * Keeps an in-memory cache of remote hosts, keyed by address and connection id, that is filled
 * from the repository once at construction. Each change is written to the repository first, then
 * applied to the cache. After a cache change, PropertyChanged is raised, carrying the name of the
 * public method that made it.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using NLog;
using Torteza.Data;
using Torteza.Persistence;

namespace Torteza.Services;

public class RemoteHostService : IRemoteHostService, INotifyPropertyChanged
{
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(RemoteHostService));
    private readonly IRemoteHostRepository _remoteHostRepository;
    private readonly Dictionary<(string address, uint? connectionId), RemoteHost> _hosts;

    public event PropertyChangedEventHandler? PropertyChanged;

    public RemoteHostService( IRemoteHostRepository repository )
    {
        _remoteHostRepository = repository;
        try
        {
            var remoteHostList = repository.GetAll();
            // Stored hosts that share an address and connection id are kept once, the first one.
            var remoteHostDictionary = remoteHostList
                .GroupBy(p => (address: p.Address, connectionId: p.ConnectionId))
                .ToDictionary(g => g.Key, g => g.First());
            _hosts = new Dictionary<(string address, uint? connectionId), RemoteHost>(remoteHostDictionary);
        }
        catch (Exception exc)
        {
            // If loading fails, the service still starts, with an empty cache.
            Logger.Error("Error loading remoteHost list: " + exc.Message);
            _hosts = new Dictionary<(string address, uint? connectionId), RemoteHost>();
        }
    }
    /// <summary>
    /// CallerMemberName fills in the caller's name, such as "UpdateHost" or "RemoveHost", so
    /// listeners learn which operation ran rather than which property changed.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public void UpdateHost( RemoteHost remoteHost )
    {
        _remoteHostRepository.UpdateHost(remoteHost.Id, remoteHost);
        // The lookup runs before the assignment below, so existing still holds the instance that
        // was cached before this call.
        var r = _hosts.TryGetValue(( remoteHost.Address, remoteHost.ConnectionId ), out var existing);
        _hosts[(remoteHost.Address, remoteHost.ConnectionId)] = remoteHost;

        // An unknown host is stored but raises no notification.
        if (!r) return;

        // The new values are copied into the old instance, so code still holding that instance
        // sees the update.
        existing.Address = remoteHost.Address;
        existing.Password = remoteHost.Password;
        existing.ConnectionId = remoteHost.ConnectionId;
        existing.Alias = remoteHost.Alias;
        existing.ThumbnailData = remoteHost.ThumbnailData;
        existing.Settings = remoteHost.Settings;
        existing.RemoteDesktopName = remoteHost.RemoteDesktopName;

        NotifyPropertyChanged();

    }


    public void SetRemoteDesktopName( string? desktopName, string address, uint? connectionId = null )
    {
        var host = GetHost(address, connectionId);
        // Returning early on an unknown host or an unchanged name avoids a needless repository
        // write. Because host is the cached instance, UpdateHost copies it onto itself and
        // notifies.
        if (host == null || desktopName == host.RemoteDesktopName) return;
        host.RemoteDesktopName = desktopName;
        UpdateHost(host);
    }

    public void RemoveHost( int hostId )
    {
        // The repository removal runs even when the id is not in the cache.
        _remoteHostRepository.RemoveHost(hostId);
        var host = _hosts.Values.FirstOrDefault(h => h.Id == hostId);
        if (host == null) 
            return;
        _hosts.Remove((host.Address, host.ConnectionId));
        NotifyPropertyChanged();
    }

    public RemoteHost? GetHost( string address, uint? connectionId = null ) => _hosts.TryGetValue((address, connectionId), out var host) ? host : null;

    public RemoteHost EnsureHost( string address, uint? connectionId = null, string? password = null )
    {
        // The repository, not the cache, decides whether the host exists, and its instance is the
        // one returned.
        var existingHost = _remoteHostRepository.GetHost(address, connectionId);
        if (existingHost is not null) return existingHost;

        var newHost = new RemoteHost { Address = address, ConnectionId = connectionId, Password = password };
        var hostId = _remoteHostRepository.CreateHost(newHost);
        newHost.Id = hostId;
        // TryAdd keeps any entry already cached under this key, but the notification still fires.
        _hosts.TryAdd((address, connectionId), newHost);

        NotifyPropertyChanged();

        return newHost;
    }

    public (bool Result, int Id) CreateHost( RemoteHost remoteHost )
    {
        try
        {
            var (r, host) = TryFindHost(remoteHost.Address, remoteHost.ConnectionId);
            // On a cache hit, the repository is not called and the cached id is returned.
            if (r && host != null)
                return ( true, host.Id );

            var remoteHostId = _remoteHostRepository.CreateHost(remoteHost);
            _hosts.TryAdd(( remoteHost.Address, remoteHost.ConnectionId ), remoteHost);
            NotifyPropertyChanged();
            return ( true, remoteHostId );
        }
        catch (Exception exc)
        {
            Logger.Error(exc, "Error creating remoteHost: " + exc.Message);
            // Any failure is reported as (false, -1) rather than thrown.
            return ( false, -1 );
        }
    }

    private ( bool ok, RemoteHost? remoteHost ) TryFindHost( string? hostAddress, uint? dispatcherHostId )
    {
        var r = _hosts.TryGetValue((hostAddress, dispatcherHostId), out var host);
        // ok is true only when the key was found.
        return host == null ? ( r, null ) : ( r, host );
    }
}
