// Stand-in for the vendor's WPF UI kit (not available): base class of the main shell window (close confirmation, logging).
using System.ComponentModel;
using System.Windows;
using GlavSoft.RemoteCoreSDK;
using RemoteCore.Viewer.Core.Loggers;

namespace GlavSoft.UI.WPF.Controls;

public class ShellBase : Window
{
    public bool ConfirmClose { get; set; }

    public IViewerLogger Logger { get; set; }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Asked only while the window is visible; a shell never shown closes without asking.
        if (!e.Cancel && ConfirmClose && IsVisible
            && MessageBox.Show(this, "Close the application?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question)
                != MessageBoxResult.Yes)
        {
            e.Cancel = true;
        }

        if (!e.Cancel)
        {
            Logger?.Debug("Closing main window", new LogMetaInformation(nameof(ShellBase), null));
        }

        base.OnClosing(e);
    }
}
