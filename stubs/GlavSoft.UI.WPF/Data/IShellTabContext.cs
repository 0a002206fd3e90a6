// Stand-in for the vendor's WPF UI kit (not available): what a shell tab's view model exposes to the tab header.
using System.Windows.Input;

namespace GlavSoft.UI.WPF.Data;

public interface IShellTabContext
{
    string DisplayedTitle { get; }

    string IconResourceKey { get; }

    bool IsCloseable { get; }

    ICommand CloseCommand { get; }
}
