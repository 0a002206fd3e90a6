/*
 * Polls the local host service every second, starting 100 ms after construction. Each poll
 * publishes the installed, service-started and application-started flags together as one immutable
 * LocalHostState.
 */
using System.Threading;
using Prism.Mvvm;
using Torteza.Services;

namespace Torteza.ViewModels;

public record LocalHostState(
    bool IsServiceInstalled,
    bool IsServiceStarted,
    bool IsApplicationStarted
);

public class LocalHostStateViewModel : BindableBase
{
    private LocalHostState _state;


    public LocalHostState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    private ILocalHost _localhost;
    private Timer _timer;
    
    public LocalHostStateViewModel(ILocalHost localhost)
    {
        _localhost = localhost;
        
        _timer = new Timer(o =>
        {
            // Runs on a timer thread. Because the record has value equality, SetProperty raises a
            // change only when one of the three flags differs from the last poll.
            State = new LocalHostState(
                _localhost.Service.IsServiceInstalled, _localhost.Service.IsServiceStarted,
                _localhost.Service.IsApplicationStarted);
        }, null, 100, 1000);
    }
    
    
}
