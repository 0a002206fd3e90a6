// Stand-in for Prism's DialogService (Prism is not served here): only what Torteza calls.
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;

namespace Prism.Services.Dialogs;

/// <summary>
/// Shows a dialog registered with RegisterDialog: the view, with the view model as DataContext,
/// hosted in a new window titled by the view model's Title.
/// </summary>
public class DialogService : IDialogService
{
    private readonly IContainerExtension _container;

    public DialogService(IContainerExtension container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
    }

    /// <summary>
    /// RequestClose keeps its result and closes the window; CanCloseDialog() false cancels any
    /// close. When the window has closed the callback gets the kept result, or None.
    /// </summary>
    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        if (name == null || !ViewRegistry.Dialogs.TryGetValue(name, out var registration))
        {
            throw new InvalidOperationException($"No dialog is registered as '{name}'.");
        }

        var view = _container.Resolve(registration.View) as FrameworkElement
            ?? throw new InvalidOperationException($"Dialog view {registration.View.FullName} is not a FrameworkElement.");
        var viewModel = _container.Resolve(registration.ViewModel) as IDialogAware
            ?? throw new InvalidOperationException($"Dialog view model {registration.ViewModel.FullName} is not IDialogAware.");
        view.DataContext = viewModel;

        var window = new Window
        {
            Content = view,
            SizeToContent = SizeToContent.WidthAndHeight,
        };

        var owner = Application.Current?.MainWindow;
        if (owner != null && !ReferenceEquals(owner, window) && owner.IsVisible)
        {
            window.Owner = owner;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // Bound through the interface property, so later Title changes show as well.
        var titleProperty = typeof(IDialogAware).GetProperty(nameof(IDialogAware.Title));
        window.SetBinding(Window.TitleProperty, new Binding
        {
            Path = new PropertyPath("(0)", titleProperty),
            Source = viewModel,
            Mode = BindingMode.OneWay,
        });

        IDialogResult result = null;
        Action<IDialogResult> requestClose = null;
        CancelEventHandler closing = null;
        EventHandler closed = null;

        requestClose = dialogResult =>
        {
            result = dialogResult;
            window.Close();
        };
        closing = (_, e) =>
        {
            if (!viewModel.CanCloseDialog())
            {
                e.Cancel = true;
            }
        };
        closed = (_, _) =>
        {
            viewModel.RequestClose -= requestClose;
            window.Closing -= closing;
            window.Closed -= closed;
            viewModel.OnDialogClosed();
            BindingOperations.ClearBinding(window, Window.TitleProperty);
            window.Content = null;
            callback?.Invoke(result ?? new DialogResult());
        };

        viewModel.RequestClose += requestClose;
        window.Closing += closing;
        window.Closed += closed;

        viewModel.OnDialogOpened(parameters ?? new DialogParameters());

        window.ShowDialog();
    }
}
