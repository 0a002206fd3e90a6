// Stand-in for Prism's DialogResult (Prism is not served here): only what Torteza calls.
namespace Prism.Services.Dialogs;

public enum ButtonResult
{
    None,
    OK,
    Cancel,
}

public interface IDialogResult
{
    ButtonResult Result { get; }

    IDialogParameters Parameters { get; }
}

/// <summary>
/// A dialog's outcome; Parameters is empty unless given.
/// </summary>
public class DialogResult : IDialogResult
{
    public DialogResult()
        : this(ButtonResult.None)
    {
    }

    public DialogResult(ButtonResult result)
        : this(result, new DialogParameters())
    {
    }

    public DialogResult(ButtonResult result, IDialogParameters parameters)
    {
        Result = result;
        Parameters = parameters;
    }

    public ButtonResult Result { get; }

    public IDialogParameters Parameters { get; }
}
