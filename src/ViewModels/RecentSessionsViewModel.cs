/*
 * Lists recent sessions from the session service, capped at 20, and offers commands to remove or
 * connect to the selected entries. RecentSessions is fetched from the service on every read. The
 * service's RecentSessionListChanged event and each removal raise a change notification so
 * bindings read it again. Connecting depends on the optional ConnectionViewModel and is disabled
 * while it is unset.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommandLine;
using GlavSoft.UI.WPF.MVVM;
using Prism.Commands;
using Prism.Mvvm;
using Torteza.Models;
using Torteza.Services;
using Resources = GlavSoft.UI.WPF.Properties.Resources;

namespace Torteza.ViewModels;

public class RecentSessionsViewModel : BindableBase
{
    private const int LastUniqSessionCount = 20;

    private readonly ISessionService _sessionService;

    /// <summary>
    /// While this is null, ConnectionEnabled is false and OnConnect does nothing.
    /// </summary>
    public ConnectionViewModel? ConnectionViewModel { get; set; } = null;

    public RecentSessionsViewModel(ISessionService sessionService)
    {
        _sessionService = sessionService;
        _sessionService.RecentSessionListChanged += () => RaisePropertyChanged(nameof(RecentSessions));
        RemoveCommand = new DelegateCommand<object>(OnRemove);
        ConnectCommand = new DelegateCommand<object>(OnConnect);
    }

    public bool ConnectionEnabled
    {
        get => ConnectionViewModel?.ConnectionEnabled ?? false;
    }

    public string Title => Resources.RecentSessions;

    public ICollection<SessionModel> RecentSessions
    {
        get => _sessionService.GetRecentSessions(LastUniqSessionCount);
    }  

    public ICommand RemoveCommand { get; }
    public ICommand ConnectCommand { get; }

    private void OnRemove(object selectedItems)
    {
        // Expects the selection as an ICollection<object>; any other argument, including null, is
        // ignored. Every item must be a SessionModel, or Cast throws when the items are
        // enumerated.
        if (selectedItems is not ICollection<object> list) return;
        var sessions = list.Cast<SessionModel>().Select(s => s.Session).ToList();
        _sessionService.RemoveSessions(sessions);
        RaisePropertyChanged(nameof(RecentSessions));
    }

    private void OnConnect(object selectedItems)
    {
        if (!ConnectionEnabled) return;
        if (selectedItems is not ICollection<object> list) return;

        // Only the first selected session is connected, through that model's own command.
        var model = list.Cast<SessionModel>().FirstOrDefault();
        model?.ConnectCommand.Execute(null);
    }
}
