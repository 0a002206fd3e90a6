// Stand-in for the vendor's WPF UI kit (not available): simple notification and password prompts.
namespace GlavSoft.UI.WPF.MVVM;

public interface IDialogServiceExt
{
    void ShowNotification(string title, string message);

    string RequestPassword(string title, string message);
}
