/*
 * Mirrors the local host's server information and connection history into bindable properties for
 * a view. The constructor seeds Info from the host's current Info. It then subscribes to the
 * host's ServerInfoChanged and ConnectionHistoryChanged events, whose handlers reassign the
 * matching properties so change notifications reach the bindings. Setting Info also derives
 * DispatcherInfo from it.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Torteza.Services;
using Torteza.Services.LocalHostControl;

namespace Torteza.ViewModels;

public class LocalHostInfoViewModel : BindableBase
{
    private readonly ILocalHost _localHost;
    private ServerInfo? _serverInfo;

    private DispatcherInfo? _dispatcherInfo;
    private ConnectionHistoryItem? _connectionHistoryItem;
    private List<ConnectionHistoryItem>? _connectionHistoryItems;

    public LocalHostInfoViewModel(ILocalHost localHost)
    {
        _localHost = localHost;
        Info = _localHost.Info;

        SubscribeToServerInfo();
        SubscribeToConnectionHistory();
    }

    private void SubscribeToServerInfo()
    {
        _localHost.ServerInfoChanged += OnServerInfoChanged;
    }

    private void OnServerInfoChanged(ServerInfo info)
    {
        Info = info;
    }
    
    
    private void SubscribeToConnectionHistory()
    {
        _localHost.ConnectionHistoryChanged += OnConnectionHistoryChanged;
    }

    /// <summary>
    /// The list reference is assigned as given, so if the host passes the same list instance again,
    /// SetProperty sees no change and raises no notification.
    /// </summary>
    private void OnConnectionHistoryChanged(List<ConnectionHistoryItem> items)
    {
        ConnectionHistoryItems = items;
    }

    public ServerInfo? Info
    {
        get => _serverInfo;
        set
        {
            SetProperty(ref _serverInfo, value);
            // Takes the first dispatcher entry, or null when Info is null, its DispatcherInfos is
            // null or that list is empty. This runs on every assignment, even when SetProperty
            // found the value unchanged.
            DispatcherInfo = value?.DispatcherInfos?.FirstOrDefault();
        }
    }


    public DispatcherInfo? DispatcherInfo
    {
        get => _dispatcherInfo; 
        set => SetProperty(ref _dispatcherInfo, value);
    }

    public ConnectionHistoryItem? ConnectionHistoryItem
    {
        get => _connectionHistoryItem;
        set => SetProperty(ref _connectionHistoryItem, value);
    }

    public List<ConnectionHistoryItem>? ConnectionHistoryItems
    {
        get => _connectionHistoryItems;
        set => SetProperty(ref _connectionHistoryItems, value);
    }
    
}
