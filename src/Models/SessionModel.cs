/*
 * View model that wraps one RemoteHostSession for data binding. Getters read from the session's
 * remote host. The name and alias setters go through ISessionService, keyed by the host's
 * connection id. Thumbnail change notifications from the host are re-raised so bound views
 * refresh. ConnectCommand builds a RunSessionRequest from the config's dispatcher, the displayed
 * alias, the connection id and the password.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

using Prism.Commands;
using Prism.Mvvm;

using Torteza.Data;
using Torteza.Persistence;
using Torteza.Services;

namespace Torteza.Models;

public class SessionModel : BindableBase
{
    private readonly ISessionService _sessionService;
    private readonly AppConfig _appConfig;

    public SessionModel(
        ISessionService sessionService,
        RemoteHostSession remoteHostSession,
        ISingleEntryRepository<AppConfig> appConfigRepo)
    {
        _sessionService = sessionService;
        Session = remoteHostSession;
        // Lets thumbnail changes on the host reach bindings on this model through
        // HostOnPropertyChanged.
        Session.RemoteHost.PropertyChanged += HostOnPropertyChanged;
        Created = remoteHostSession.Created;
        ConnectCommand = new DelegateCommand(OnConnect);
        // The config object is fetched once; its Dispatcher is read each time OnConnect runs.
        _appConfig = appConfigRepo.GetData();
    }

    public RemoteHostSession Session { get; }

    public string RemoteDesktopName
    {
        get
        {
            return Session.RemoteHost.RemoteDesktopName;
        }
        set
        {
            // Without a connection id the setter does nothing. With one, the value is only passed
            // to the service and nothing is stored locally here.
            uint? connectionId = Session.RemoteHost.ConnectionId;
            if (connectionId != null)
            {
                _sessionService.SetRemoteDesktopName(value, connectionId.Value);
            }
        }
    }

    public string Alias
    {
        get
        {
            // Falls back to the desktop name when the host has no alias.
            return Session.RemoteHost.Alias ?? RemoteDesktopName;
        }
        set
        {
            // The alias is stored locally even without a connection id; a null alias is kept
            // locally but never sent to the service. The service is told first, because it
            // compares with the alias it holds, which is this session's.
            uint? connectionId = Session.RemoteHost.ConnectionId;
            if (connectionId != null && value != null)
            {
                _sessionService.SetAlias(value, connectionId.Value);
            }
            Session.RemoteHost.Alias = value;
        }
    }

    public byte[] ThumbnailData => Session.RemoteHost.ThumbnailData;

    public string DisplayName => Session.RemoteHost.ToString();

    public ICommand ConnectCommand { get; }

    public DateTime Created { get; }

    private void OnConnect()
    {
        // Alias here may be the desktop-name fallback when the host has no alias of its own.
        RunSessionRequest request = new(_appConfig.Dispatcher, Alias, Session.RemoteHost.ConnectionId, Session.RemoteHost.Password);
        _sessionService.RunSession(request);
    }

    private void HostOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Matches by the literal property name, so a null name, which signals that all properties
        // changed, raises nothing.
        if (e.PropertyName?.Equals("ThumbnailData") ?? false)
        {
            RaisePropertyChanged(nameof(ThumbnailData));
        }
    }
}
