// Stand-in for Prism's dialog interfaces (Prism is not served here): only what Torteza calls.
namespace Prism.Services.Dialogs;

public interface IDialogService
{
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

/// <summary>
/// Implemented by a dialog's view model.
/// </summary>
public interface IDialogAware
{
    string Title { get; }

    event Action<IDialogResult> RequestClose;

    bool CanCloseDialog();

    void OnDialogClosed();

    void OnDialogOpened(IDialogParameters parameters);
}
