// Stand-in for the vendor's remote-viewer SDK (not available): the remote-desktop view control. It renders nothing
// remote and speaks no protocol; it only holds the data stream it is given and tracks its state.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GlavSoft.RemoteCoreSDK.Viewer.Data;
using GlavSoft.RemoteCoreSDK.Viewer.FileTransfer;
using RemoteCore.Viewer.Core;
using RemoteCore.Viewer.Core.Loggers;

namespace GlavSoft.RemoteCoreSDK.Viewer.WPF;

public class RemoteDesktopControl : Control, IDisposable
{
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
        nameof(State), typeof(ViewerState), typeof(RemoteDesktopControl),
        new FrameworkPropertyMetadata(ViewerState.Disconnected));

    public static readonly DependencyProperty IsFileTransferAvailableProperty = DependencyProperty.Register(
        nameof(IsFileTransferAvailable), typeof(bool), typeof(RemoteDesktopControl),
        new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty RemoteDesktopNameProperty = DependencyProperty.Register(
        nameof(RemoteDesktopName), typeof(string), typeof(RemoteDesktopControl),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ProtocolStringProperty = DependencyProperty.Register(
        nameof(ProtocolString), typeof(string), typeof(RemoteDesktopControl),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty RemoteScreensProperty = DependencyProperty.Register(
        nameof(RemoteScreens), typeof(List<RemoteScreenInfo>), typeof(RemoteDesktopControl),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty IgnoreInputProperty = DependencyProperty.Register(
        nameof(IgnoreInput), typeof(bool), typeof(RemoteDesktopControl),
        new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty ClipboardEnabledProperty = DependencyProperty.Register(
        nameof(ClipboardEnabled), typeof(bool), typeof(RemoteDesktopControl),
        new FrameworkPropertyMetadata(false));

    private readonly ViewerCommand _stopCommand;
    private readonly List<FileTransferExtension> _extensions = new List<FileTransferExtension>();
    private IViewerLogger _logger;
    private Stream _stream;

    public RemoteDesktopControl()
    {
        _stopCommand = new ViewerCommand(_ => Stop(), _ => _stream != null);
        SelectRemoteScreenCommand = new ViewerCommand(p => SelectedRemoteScreen = p as RemoteScreenInfo);
        Template = CreateDefaultTemplate();
    }

    // The stand-in has no protocol engine, so these are never raised; they exist for the app to subscribe to.
#pragma warning disable CS0067
    public event Action<byte[]> Captured;

    public event EventHandler<ErrorEventArgs> AuthenticationError;

    public event EventHandler Connect;

    public event EventHandler<RequestTightAuthCapabilityEventArgs> TightAuthCapabilityRequested;

    public event EventHandler<ErrorEventArgs> Error;
#pragma warning restore CS0067

    public event EventHandler Disconnect;

    public ViewerState State
    {
        get => (ViewerState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public bool IsFileTransferAvailable
    {
        get => (bool)GetValue(IsFileTransferAvailableProperty);
        set => SetValue(IsFileTransferAvailableProperty, value);
    }

    public string RemoteDesktopName
    {
        get => (string)GetValue(RemoteDesktopNameProperty);
        set => SetValue(RemoteDesktopNameProperty, value);
    }

    public string ProtocolString
    {
        get => (string)GetValue(ProtocolStringProperty);
        set => SetValue(ProtocolStringProperty, value);
    }

    public List<RemoteScreenInfo> RemoteScreens
    {
        get => (List<RemoteScreenInfo>)GetValue(RemoteScreensProperty);
        set => SetValue(RemoteScreensProperty, value);
    }

    public bool IgnoreInput
    {
        get => (bool)GetValue(IgnoreInputProperty);
        set => SetValue(IgnoreInputProperty, value);
    }

    public bool ClipboardEnabled
    {
        get => (bool)GetValue(ClipboardEnabledProperty);
        set => SetValue(ClipboardEnabledProperty, value);
    }

    public bool ReconnectOnAuthenticationFail { get; set; }

    public ConnectionMode ConnectionMode { get; set; }

    public BppType PixelFormat { get; set; }

    public ICommand StopCommand => _stopCommand;

    public ICommand SelectRemoteScreenCommand { get; }

    public RemoteScreenInfo SelectedRemoteScreen { get; private set; }

    public ViewerCore Core { get; } = new ViewerCore();

    public void RegisterExtension(FileTransferExtension extension)
    {
        if (extension != null)
        {
            _extensions.Add(extension);
        }
    }

    public void SetLogger(IViewerLogger logger)
    {
        _logger = logger;
    }

    public void SendCadCommand()
    {
        Log("Ctrl+Alt+Del requested; the stand-in viewer has no protocol to send it over.");
    }

    public void Start(Stream stream)
    {
        RunOnUiThread(() =>
        {
            _stream = stream;
            State = ViewerState.Connecting;
            _stopCommand.RaiseCanExecuteChanged();
            Log("Data stream received; the stand-in viewer cannot speak the protocol, staying in Connecting.");
        });
    }

    public void Dispose()
    {
        if (_stream != null)
        {
            Stop();
        }
    }

    private void Stop()
    {
        RunOnUiThread(() =>
        {
            var stream = _stream;
            if (stream == null)
            {
                return;
            }

            _stream = null;
            try
            {
                stream.Dispose();
            }
            catch (Exception ex)
            {
                Log("Closing the data stream failed.", ex);
            }

            State = ViewerState.Disconnected;
            _stopCommand.RaiseCanExecuteChanged();
            Log("Stopped.");
            Disconnect?.Invoke(this, EventArgs.Empty);
        });
    }

    private void RunOnUiThread(Action action)
    {
        if (Dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            Dispatcher.Invoke(action);
        }
    }

    private void Log(string message, Exception exception = null)
    {
        _logger?.Debug(message, new LogMetaInformation(nameof(RemoteDesktopControl), exception));
    }

    private static ControlTemplate CreateDefaultTemplate()
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding(nameof(ProtocolString))
        {
            RelativeSource = RelativeSource.TemplatedParent,
            TargetNullValue = "No remote screen",
        });
        text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        text.SetValue(TextBlock.ForegroundProperty, Brushes.Gray);

        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, Brushes.Black);
        border.AppendChild(text);

        return new ControlTemplate(typeof(RemoteDesktopControl)) { VisualTree = border };
    }
}
