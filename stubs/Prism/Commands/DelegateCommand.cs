// Stand-in for Prism's DelegateCommand (Prism is not served here): only what Torteza calls.
using System.Windows.Input;

namespace Prism.Commands;

/// <summary>
/// Command over an action and an optional predicate. CanExecuteChanged is raised on the
/// SynchronizationContext that was current when the command was created, if there was one.
/// </summary>
public class DelegateCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;
    private readonly SynchronizationContext _context;

    public DelegateCommand(Action execute)
        : this(execute, () => true)
    {
    }

    public DelegateCommand(Action execute, Func<bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        _context = SynchronizationContext.Current;
    }

    public event EventHandler CanExecuteChanged;

    public void RaiseCanExecuteChanged()
    {
        CommandEvents.Raise(_context, CanExecuteChanged, this);
    }

    void ICommand.Execute(object parameter) => _execute();

    bool ICommand.CanExecute(object parameter) => _canExecute();
}

/// <summary>
/// Same as DelegateCommand, with the command parameter cast to T; a null parameter is passed as
/// default(T).
/// </summary>
public class DelegateCommand<T> : ICommand
{
    private readonly Action<T> _execute;

    public DelegateCommand(Action<T> execute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    public event EventHandler CanExecuteChanged
    {
        add { }
        remove { }
    }

    bool ICommand.CanExecute(object parameter) => true;

    void ICommand.Execute(object parameter) => _execute(parameter == null ? default : (T)parameter);
}

internal static class CommandEvents
{
    /// <summary>
    /// Posts to the captured context when called from elsewhere, otherwise raises directly.
    /// </summary>
    public static void Raise(SynchronizationContext context, EventHandler handler, object sender)
    {
        if (handler == null)
        {
            return;
        }

        if (context != null && context != SynchronizationContext.Current)
        {
            context.Post(_ => handler(sender, EventArgs.Empty), null);
        }
        else
        {
            handler(sender, EventArgs.Empty);
        }
    }
}
