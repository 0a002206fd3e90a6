/*
 * Declares three contracts: controlling a local host process or service, storing remote host
 * records, and tracking remote sessions. Hosts and sessions are looked up by address, by an
 * optional connection id, or by a request object. The local host reports its state through three
 * flags and a string event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Torteza.Data;
using Torteza.Models;

namespace Torteza.Services
{
    public interface ILocalHostService
    {
        /// <summary>
        /// Start and stop take the same serviceMode and timeout pair; callers that omit
        /// forceRestart or onExit get false.
        /// </summary>
        Task<bool> StartLocalHostAsync(bool serviceMode, int timeout, bool forceRestart = false);
        Task StopLocalHostAsync(bool serviceMode, int timeout, bool onExit = false);
        Task<bool> UninstallService(int timeout, bool onExit = false);
        Task KillLocalHostProcess();
        void ConnectToDispatcher(bool serviceMode, string dispatcherAddress, uint? connectionId = null, string token = null);
        bool IsApplicationStarted { get; }
        bool IsServiceInstalled { get; }
        bool IsServiceStarted { get; }
        event System.Action<string> StateChanged;
    }

    public interface IRemoteHostService : INotifyPropertyChanged
    {
        (bool Result, int Id) CreateHost(RemoteHost remoteHost);
        void UpdateHost(RemoteHost remoteHost);
        void RemoveHost(int hostId);
        RemoteHost GetHost(string address, uint? connectionId = null);
        /// <summary>
        /// connectionId and password are optional, so callers may pass only an address.
        /// </summary>
        RemoteHost EnsureHost(string address, uint? connectionId = null, string password = null);
        void SetRemoteDesktopName(string remoteDesktopName, string address, uint? connectionId = null);
    }

    public interface ISessionService
    {
        void RunSession(RunSessionRequest request);

        RemoteHostSession GetSession(RunSessionRequest request);
        RemoteHostSession GetSession(uint connectionId);

        void RemoveSessions(ICollection<RemoteHostSession> session);

        ICollection<SessionModel> GetRecentSessions(int count);

        /// <summary>
        /// Being a settable Action rather than an event, each assignment replaces the previous
        /// handler.
        /// </summary>
        Action RecentSessionListChanged { get; set; }

        void RemoveAll();

        void UpdateSession(RemoteHostSession session);

        void SetRemoteDesktopName(string desktopName, uint connectionId);

        void SetAlias(string alias, uint connectionId);

        int RemoteScreenTabsCount();
    }
}
