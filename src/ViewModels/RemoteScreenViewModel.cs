/*
 * Runs one remote session tab. Navigation supplies a RunSessionRequest, from which the switches,
 * password and title are set before Starting is raised. Connect, given the viewer control, checks
 * the remote ID, opens a WebRTCStream and starts the control on it. Reconnect and OnAuthError
 * close the current stream and connect again, OnAuthError after asking for a password and storing
 * it on the session. A timer samples the open stream every second into ConnectionInfo, and Dispose
 * sets IsStopping so pending reconnects stop and late streams are thrown away.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GlavSoft.RemoteCoreSDK.Viewer.Data;
using GlavSoft.UI.WPF.Controls;
using GlavSoft.UI.WPF.Data;
using GlavSoft.UI.WPF.MVVM;
using NLog;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Torteza.Converters;
using Torteza.Data;
using Torteza.Extensions;
using Torteza.License;
using Torteza.Models;
using Torteza.Navigation;
using Torteza.Services;

namespace Torteza.ViewModels;

/// <summary>
/// One remote session in its own tab: it opens a data channel to the remote ID through the
/// commutator and hands it to the viewer control.
/// </summary>
public class RemoteScreenViewModel : BindableBase, INavigationAware, IShellTabContext, IDisposable
{
    private static readonly NLog.ILogger Logger = LogManager.GetLogger(nameof(RemoteScreenViewModel));
    /// <summary>
    /// Milliseconds Reconnect waits between closing the old stream and connecting again.
    /// </summary>
    private const int ReconnectDelay = 3000;
    /// <summary>
    /// Milliseconds between samples, so the byte differences in LoadConnectionInfo are about one
    /// second's traffic.
    /// </summary>
    private const int ConnectionInfoPeriod = 1000;

    private readonly ISessionService _sessionService;
    private readonly ILicenseService _licenseService;
    private readonly IDialogServiceExt _dialogService;
    private readonly Timer _connectionInfoTimer;
    private RunSessionRequest _request;
    private string _password;
    private WebRTCStream _stream;
    /// <summary>
    /// Together with _lastSent, the totals seen at the previous sample. Both reset to 0 when a new
    /// stream opens.
    /// </summary>
    private ulong _lastReceived;
    private ulong _lastSent;
    /// <summary>
    /// Viewer updates counted since the last sample. OnUpdate may run on another thread, hence the
    /// Interlocked access.
    /// </summary>
    private int _updates;
    private bool _disposed;
    private string _title;
    private string _remoteDesktopName;
    /// <summary>
    /// Starts empty. OnNavigatedTo treats an empty error as "nothing failed", so a fresh tab with a
    /// request is not restarted.
    /// </summary>
    private string _error = string.Empty;
    private ViewerState _viewerState;
    private string _protocolString;
    private bool _ignoreInput;
    private bool _clipboardEnabled;
    private bool _isFileTransferAvailable;
    private ConnectionInfo _connectionInfo;

    public RemoteScreenViewModel(ISessionService sessionService, ILicenseService licenseService,
        IDialogServiceExt dialogService, IRegionManager regionManager)
    {
        _sessionService = sessionService;
        _licenseService = licenseService;
        _dialogService = dialogService;
        // This Timer constructor creates the timer stopped. It only starts ticking once
        // OpenDataChannel calls Change.
        _connectionInfoTimer = new Timer(_ => LoadConnectionInfo());
        CloseCommand = this.CreateCloseCommand(regionManager, Logger);
        CadCommand = new DelegateCommand(() => SendCadCommand?.Invoke());
    }

    public event Action Starting;
    public event Action Stopping;

    public uint? RemoteHostConnectionId => _request?.RemoteHostConnectionId;

    public string Title
    {
        get => _title;
        private set
        {
            // DisplayedTitle is built from Title, so it is announced with it.
            if (SetProperty(ref _title, value)) RaisePropertyChanged(nameof(DisplayedTitle));
        }
    }

    /// <summary>
    /// For example, name "Office" and Title "12345" give "Office (12345)". An empty name, or a name
    /// equal to the title, gives the title alone.
    /// </summary>
    public string DisplayedTitle => string.IsNullOrEmpty(_remoteDesktopName) || _remoteDesktopName == Title ? Title : $"{_remoteDesktopName} ({Title})";
    public string IconResourceKey => null;
    public bool IsCloseable => true;
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Set by the view to the viewer control's Ctrl+Alt+Del.
    /// </summary>
    public Action SendCadCommand { get; set; }
    public ICommand CadCommand { get; }

    public bool IsStopping { get; private set; }
    public bool IsAuthenticationRetryPending { get; private set; }

    public bool IgnoreInput
    {
        get => _ignoreInput;
        private set => SetProperty(ref _ignoreInput, value);
    }

    public bool LowQuality { get; private set; }
    public int LastDisplayId { get; private set; }

    public bool ClipboardEnabled
    {
        get => _clipboardEnabled;
        set => SetProperty(ref _clipboardEnabled, value);
    }

    public string Error
    {
        get => _error;
        private set => SetProperty(ref _error, value);
    }

    public ViewerState ViewerState
    {
        get => _viewerState;
        set => SetProperty(ref _viewerState, value);
    }

    public string ProtocolString
    {
        get => _protocolString;
        set => SetProperty(ref _protocolString, value);
    }

    public bool IsFileTransferAvailable
    {
        get => _isFileTransferAvailable;
        set => SetProperty(ref _isFileTransferAvailable, value);
    }

    public ConnectionInfo ConnectionInfo
    {
        get => _connectionInfo;
        private set => SetProperty(ref _connectionInfo, value);
    }

    /// <summary>
    /// A tab is reused only for the same remote ID.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext) =>
        navigationContext.Parameters.GetValue<RunSessionRequest>("RunRequest")?.RemoteHostConnectionId == RemoteHostConnectionId;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// The request's switches win over the ones saved for the host; a reused tab keeps a running
    /// session and starts again one whose data channel failed to open.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // A tab that already has a request is left alone while it has a stream or no error,
        // including one that is still connecting. Only a tab without a stream and with a reported
        // error takes the new request and starts again.
        if (_request != null && (_stream != null || Error == string.Empty)) return;

        _request = navigationContext.Parameters.GetValue<RunSessionRequest>("RunRequest");
        var host = _sessionService.GetSession(_request)?.RemoteHost;
        // A password in the request wins over the one saved for the host. It may stay null when
        // neither has one.
        _password = _request.Password ?? host?.Password;
        IgnoreInput = _request.IgnoreInput ?? host?.Settings?.IgnoreInput ?? false;
        LowQuality = _request.LowQuality ?? host?.Settings?.LowQuality ?? false;
        // Display 0 is used when nothing was saved for the host.
        LastDisplayId = host?.Settings?.CurrentDisplay ?? 0;
        _remoteDesktopName = host?.RemoteDesktopName;
        // Without a connection ID, the request's display name becomes the title.
        Title = RemoteHostConnectionId?.ToString().Hyphenate() ?? _request.DisplayName;
        Starting?.Invoke();
    }

    /// <summary>
    /// Hands the opened data channel to the viewer control with the password.
    /// </summary>
    public async Task Connect(RemoteScreen rs)
    {
        // A null stream has already been reported through Error, so there is nothing more to do.
        var stream = await OpenDataChannel();
        if (stream == null) return;
        rs.Password = _password;
        rs.Start(stream);
    }

    /// <summary>
    /// Checks that the remote ID is reachable through the commutator, then opens a data channel to
    /// it; null, with the error reported, when either fails.
    /// </summary>
    public async Task<WebRTCStream> OpenDataChannel()
    {
        // Clears the previous error so this attempt starts clean.
        Error = string.Empty;
        var url = _request.Dispatcher.Address;
        var license = _licenseService.LicenseInfo?.Data?.Raw ?? string.Empty;
        var remoteId = RemoteHostConnectionId?.ToString();

        try
        {
            // The availability check comes first. A false result reports the error and opens no
            // channel.
            if (!await WebRTCStream.AvCheckAsync(url, license, remoteId))
            {
                ReportSessionError($"The remote computer {Title} is not available.");
                return null;
            }

            var stream = await WebRTCStreamFactory.OpenAsync(url, license, remoteId);
            // Dispose may have run during the await and already closed the streams. A stream that
            // finishes opening afterwards is disposed, not kept.
            if (IsStopping)
            {
                stream.Dispose();
                return null;
            }

            // The previous stream is closed before it is replaced. The totals are reset, so the
            // first sample's rate equals the bytes moved so far.
            CloseStream();
            _stream = stream;
            _lastReceived = _lastSent = 0;
            _stream.LoadStreamInfo();
            // Starts the timer, or restarts it on a reconnect, with a 1000 ms first delay and
            // period.
            _connectionInfoTimer.Change(ConnectionInfoPeriod, ConnectionInfoPeriod);
            return stream;
        }
        catch (Exception ex)
        {
            // Any exception from the check or the open ends up in Error. Nothing is thrown on to
            // Connect.
            Logger.Error(ex, $"Can't connect to {Title}");
            ReportSessionError(ex.Message);
            return null;
        }
    }

    public async Task Reconnect(RemoteScreen rs)
    {
        // On a closing tab, no stream is touched and no new attempt begins.
        if (IsStopping) return;
        CloseStream();
        await Task.Delay(ReconnectDelay);
        // Checked again because the tab may have been disposed during the 3000 ms wait.
        if (!IsStopping) await Connect(rs);
    }

    /// <summary>
    /// Asks the user for the password and connects again with it; a cancelled prompt ends the
    /// attempt with an error.
    /// </summary>
    public async void OnAuthError(RemoteScreen rs)
    {
        // Only one password prompt runs at a time; a second auth error during it is ignored.
        if (IsAuthenticationRetryPending) return;
        IsAuthenticationRetryPending = true;
        try
        {
            var password = _dialogService.RequestPassword(Title, $"Enter the password of {Title}");
            // A null answer is taken as a cancelled prompt.
            if (password == null)
            {
                ReportSessionError("Authentication failed.");
                return;
            }

            _password = password;
            // The password is saved to the stored session only when one exists. The in-memory
            // _password is used for the retry either way.
            var session = _sessionService.GetSession(_request);
            if (session != null)
            {
                session.RemoteHost.Password = password;
                _sessionService.UpdateSession(session);
            }

            rs.AuthErrorProcessed = true;
            // The failed stream is closed before connecting again.
            CloseStream();
            await Connect(rs);
        }
        finally
        {
            // Cleared only after the new connection attempt has finished or failed.
            IsAuthenticationRetryPending = false;
        }
    }

    public void ReportSessionError(string message)
    {
        Logger.Warn($"Session {Title}: {message}");
        // A non-empty Error also lets a later navigation to this tab start the session again.
        Error = message;
    }

    public void SetRemoteDesktopName(string remoteDesktopName)
    {
        _remoteDesktopName = remoteDesktopName;
        RaisePropertyChanged(nameof(DisplayedTitle));
        // The shown name is updated in every case. It is stored only when the tab has a connection
        // ID and the name is non-empty.
        if (RemoteHostConnectionId is { } id && !string.IsNullOrEmpty(remoteDesktopName))
            _sessionService.SetRemoteDesktopName(remoteDesktopName, id);
    }

    /// <summary>
    /// Keeps the captured screen image as the session's thumbnail.
    /// </summary>
    public void Capture(byte[] image)
    {
        var session = _sessionService.GetSession(_request);
        // Without a stored session, the image is dropped.
        if (session == null) return;
        session.RemoteHost.ThumbnailData = image;
        _sessionService.UpdateSession(session);
    }

    /// <summary>
    /// Pairs with the Interlocked.Exchange in LoadConnectionInfo, so no update is lost between
    /// reading and zeroing the count.
    /// </summary>
    public void OnUpdate(object sender, EventArgs e) => Interlocked.Increment(ref _updates);

    /// <summary>
    /// Saves the session's switches and display for the next connection to this host.
    /// </summary>
    public void SaveState()
    {
        var session = _request == null ? null : _sessionService.GetSession(_request);
        if (session?.RemoteHost == null) return;
        // A missing settings record starts from a new one. The with expression keeps every setting
        // not listed here.
        session.RemoteHost.Settings = (session.RemoteHost.Settings ?? new RemoteHostSettings()) with
        {
            IgnoreInput = IgnoreInput,
            LowQuality = LowQuality,
            CurrentDisplay = LastDisplayId
        };
        _sessionService.UpdateSession(session);
    }

    public void Dispose()
    {
        // A second Dispose does nothing.
        if (_disposed) return;
        _disposed = true;
        // Set before the stream is closed, so an OpenDataChannel or Reconnect still in flight sees
        // it and stops.
        IsStopping = true;
        Stopping?.Invoke();
        _connectionInfoTimer.Dispose();
        CloseStream();
    }

    public override string ToString() => $"remote session {Title}";

    private void CloseStream()
    {
        _stream?.Dispose();
        _stream = null;
    }

    /// <summary>
    /// Byte totals and per-second rates of the data channel, with the viewer's protocol and name.
    /// </summary>
    private void LoadConnectionInfo()
    {
        // Read into a local because the timer runs on a pool thread while _stream may be replaced
        // or cleared.
        var stream = _stream;
        if (stream == null) return;
        var received = stream.Recieved;
        var sent = stream.Sent;
        // The rates are differences since the last tick. For example, received totals of 5000 and
        // then 8000 give 3000 for that second. The Exchange reads the update count and sets it
        // back to 0.
        ConnectionInfo = new ConnectionInfo(Title, _remoteDesktopName, ProtocolString, null, null, null,
            stream.LocalConnectionType, stream.RemoteConnectionType, received, sent,
            received - _lastReceived, sent - _lastSent, Interlocked.Exchange(ref _updates, 0));
        _lastReceived = received;
        _lastSent = sent;
    }
}
