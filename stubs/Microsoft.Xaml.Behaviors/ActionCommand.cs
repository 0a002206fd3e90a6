// Stand-in for Microsoft.Xaml.Behaviors.Core.ActionCommand from the Microsoft.Xaml.Behaviors.Wpf package (not served here):
// a minimal ICommand that runs a delegate; CanExecute is always true.
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors.Core;

public class ActionCommand : ICommand
{
    private readonly Action _action;
    private readonly Action<object> _objectAction;

    public ActionCommand(Action action)
    {
        _action = action ?? throw new ArgumentNullException(nameof(action));
    }

    public ActionCommand(Action<object> objectAction)
    {
        _objectAction = objectAction ?? throw new ArgumentNullException(nameof(objectAction));
    }

    // Never raised: the command is always executable.
    public event EventHandler CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter)
    {
        if (_objectAction != null)
        {
            _objectAction(parameter);
        }
        else
        {
            _action();
        }
    }
}
