// Stand-in for the vendor's WPF UI kit (not available): shared command helpers (a command that never runs).
using System.Windows.Input;

namespace GlavSoft.UI.WPF.MVVM;

public static class CommandEx
{
    public static ICommand StubCommand { get; } = new NeverCommand();

    private sealed class NeverCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => false;

        public void Execute(object parameter)
        {
        }
    }
}
