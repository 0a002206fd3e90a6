// Stand-in for Prism's DialogParameters (Prism is not served here): only what Torteza calls.
using Prism.Common;

namespace Prism.Services.Dialogs;

public interface IDialogParameters
{
    T GetValue<T>(string key);

    bool TryGetValue<T>(string key, out T value);
}

/// <summary>
/// Key/value pairs passed to a dialog.
/// </summary>
public class DialogParameters : ParametersBase, IDialogParameters
{
}
