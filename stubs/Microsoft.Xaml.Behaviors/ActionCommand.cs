// Stand-in for Microsoft.Xaml.Behaviors.Core.ActionCommand from the Microsoft.Xaml.Behaviors.Wpf package (not served here):
// a minimal ICommand that runs a delegate; CanExecute is always true.
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors.Core;

public class ActionCommand : ICommand
{
    private readonly Action action;
    private readonly Action<object> objectAction;

    public ActionCommand(Action action)
    {
        this.action = action ?? throw new ArgumentNullException(nameof(action));
    }

    public ActionCommand(Action<object> objectAction)
    {
        this.objectAction = objectAction ?? throw new ArgumentNullException(nameof(objectAction));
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
        if (objectAction != null)
        {
            objectAction(parameter);
        }
        else
        {
            action();
        }
    }
}
