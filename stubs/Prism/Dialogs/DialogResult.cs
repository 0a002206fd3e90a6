// Stand-in for Prism's DialogResult (Prism is not served here): only what Torteza calls.
namespace Prism.Services.Dialogs;

public enum ButtonResult
{
    None,
    OK,
}

public interface IDialogResult
{
}

/// <summary>
/// A dialog's outcome.
/// </summary>
public class DialogResult : IDialogResult
{
    public DialogResult()
        : this(ButtonResult.None)
    {
    }

    public DialogResult(ButtonResult result)
    {
    }
}
