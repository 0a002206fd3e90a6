/*
 * Prism dialog that shows a message with an optional title and closes with an OK result.
 * OnDialogOpened always reads "message" but takes "title" only when present, so a dialog opened
 * without a title keeps its previous Title. CloseCommand raises RequestClose, which the dialog
 * service listens to.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Torteza.ViewModels;

public class NotificationDialogViewModel : BindableBase, IDialogAware
{
    public NotificationDialogViewModel()
    {
        CloseCommand = new DelegateCommand(ExecuteClose);
    }

    private void ExecuteClose()
    {
        // The null check covers the command running while no handler is attached.
        RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
    }

    public ICommand CloseCommand { get; }
    
    private string? _message;
    public string? Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        Message = parameters.GetValue<string>("message");
        if (parameters.TryGetValue<string>("title", out var title))
        {
            Title = title;
        }
    }

    private string? _title;

    public string? Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public event Action<IDialogResult>? RequestClose;
}
