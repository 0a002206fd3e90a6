using System.Windows;
using Torteza.Extensions;
using Torteza.Persistence;

namespace Torteza.Data.State;

public class ApplicationStateKeeper : IApplicationStateKeeper
{
    private readonly ISingleEntryRepository<ApplicationState> _repository;
    private Window _window;

    public ApplicationStateKeeper(ISingleEntryRepository<ApplicationState> repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// A saved position that no screen shows any more is moved back onto the primary screen. The
    /// window is kept for BackupState, which runs when it is closing, while RestoreBounds still
    /// holds its normal bounds, and again at exit, after WPF has cleared MainWindow.
    /// </summary>
    public void StartKeeper()
    {
        var window = _window = Application.Current?.MainWindow;
        if (window != null) window.Closing += (_, _) => BackupState();
        var state = _repository.GetData();
        if (window == null || state.Width <= 0 || state.Height <= 0) return;

        var bounds = new WindowState(state.Width, state.Height, new Point(state.Left, state.Top))
            .GetCorrectWindowPosition();
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = bounds.Position.X;
        window.Top = bounds.Position.Y;
        window.Width = bounds.Width;
        window.Height = bounds.Height;
        if (state.IsMaximized) window.WindowState = System.Windows.WindowState.Maximized;
    }

    public void BackupState()
    {
        var window = _window;
        if (window == null) return;

        // RestoreBounds keeps the normal size of a maximized or minimized window until it is closed;
        // then it is empty and what was saved on Closing stays.
        var bounds = window.WindowState == System.Windows.WindowState.Normal
            ? new Rect(window.Left, window.Top, window.Width, window.Height)
            : window.RestoreBounds;
        if (bounds.IsEmpty) return;

        _repository.UpdateData(new ApplicationState
        {
            Left = bounds.Left,
            Top = bounds.Top,
            Width = bounds.Width,
            Height = bounds.Height,
            IsMaximized = window.WindowState == System.Windows.WindowState.Maximized
        });
    }
}
