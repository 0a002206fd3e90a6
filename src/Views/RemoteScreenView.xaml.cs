/*
 * Hosts the remote desktop control and ties its connection lifecycle to the RemoteScreenViewModel
 * found in DataContext. The constructor registers a paced file-transfer extension and hooks
 * view-model Starting/Stopping plus control events. Starting sets up logging and pixel format,
 * then lets the view model connect. Connect routes frame-buffer updates to the view model, while
 * Disconnect and Error trigger a reconnect unless the view is disposed or stopping. Loaded and
 * Unloaded add and remove property-change listeners that copy state, name, protocol, file-transfer
 * availability and screen choice into the view model. Dispose removes all of this once, guarded by
 * _disposed.
 */
using GlavSoft.RemoteCoreSDK;
using GlavSoft.RemoteCoreSDK.Extensions.Loggers.NLog;
using GlavSoft.RemoteCoreSDK.Viewer;
using GlavSoft.RemoteCoreSDK.Viewer.WPF;
using GlavSoft.UI.WPF.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Viewer = GlavSoft.RemoteCoreSDK.Viewer;
using WebRtcFileTransferExtension = GlavSoft.RemoteCoreSDK.Viewer.FileTransfer.FileTransferExtension;
using WebRtcFileTransferPacingOptions = GlavSoft.RemoteCoreSDK.Viewer.FileTransfer.FileTransferPacingOptions;

namespace Torteza.Views;

public partial class RemoteScreenView : UserControl, IDisposable
{
    /// <summary>
    /// Byte sizes for the file-transfer pacing options; the initial block is twice the minimum.
    /// </summary>
    private const int WebRtcMinimumFileTransferBlockSize = 262144;
    private const int WebRtcInitialFileTransferBlockSize = 524288;

    private NLogLogger _rsLogger;
    private readonly Torteza.ViewModels.RemoteScreenViewModel viewModel;
    /// <summary>
    /// Shared tag for every debug line this view writes.
    /// </summary>
    private readonly LogMetaInformation _logMeta = new("RemoteScreenView", null);
    /// <summary>
    /// True while the five property-change listeners are attached, so that Loaded, Unloaded and
    /// Dispose never add or remove them twice.
    /// </summary>
    private bool _screenPropertiesSubscribed;
    /// <summary>
    /// Set first in Dispose; async handlers that are still running check it and return.
    /// </summary>
    private bool _disposed;

    public string RemoteDesktopName => RsControl.RemoteDesktopName;

    public RemoteScreenView()
    {
        InitializeComponent();
        RsControl.RegisterExtension(new WebRtcFileTransferExtension(new WebRtcFileTransferPacingOptions
        {
            MinimumBlockSize = WebRtcMinimumFileTransferBlockSize,
            InitialBlockSize = WebRtcInitialFileTransferBlockSize
        }));

        // InitializeComponent must leave a RemoteScreenViewModel in DataContext: another type
        // throws here, and null fails on the next line.
        viewModel = (Torteza.ViewModels.RemoteScreenViewModel)DataContext;

        viewModel.Starting += OnStarting;
        viewModel.Stopping += OnStopping;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        // Captures from the control go straight to the view model, with no view logic in between.
        RsControl.Captured += viewModel.Capture;
        RsControl.AuthenticationError += OnAuthenticationError;
        RsControl.Connect += OnConnect;
        RsControl.TightAuthCapabilityRequested += OnTightAuthCapabilityRequested;
        RsControl.Disconnect += OnDisconnect;
        RsControl.Error += OnError;
    }

    /// <summary>
    /// async void because it is an event handler, so exceptions from Connect are not returned to
    /// the raiser.
    /// </summary>
    private async void OnStarting()
    {
        if (_disposed) return;

        // Each start creates a fresh logger keyed by the connection id at verbose level; OnConnect
        // lowers it to INFO once connected.
        _rsLogger = new NLogLogger(LogLevel.VERBOSE, viewModel.RemoteHostConnectionId.ToString());
        RsControl.SetLogger(_rsLogger);

        // The control does not retry by itself after a failed login; OnAuthenticationError hands
        // the failure to the view model instead.
        RsControl.ReconnectOnAuthenticationFail = false;

        viewModel.SendCadCommand = RsControl.SendCadCommand;
        RsControl.ConnectionMode = Viewer.Data.ConnectionMode.Device;
        // LowQuality picks 8 bits per pixel, otherwise 32.
        SetPixelFormat(viewModel.LowQuality ? Viewer.Data.BppType.Bpp8 : Viewer.Data.BppType.Bpp32);
        await viewModel.Connect(RsControl);
    }

    private void OnStopping()
    {
        // Detaches frame updates before stopping, so the view model gets no frames while the
        // session closes.
        UnsubscribeFromFrameBufferUpdates();

        var command = RsControl.StopCommand;
        // The stop command runs only when the control exposes one and it accepts the control as
        // its parameter.
        if (command != null && command.CanExecute(RsControl))
            command.Execute(RsControl);
    }

    private void OnAuthenticationError(object sender, ErrorEventArgs e)
    {
        // Logged before the guard, so errors that are ignored still appear in the log.
        _rsLogger?.Debug("AuthenticationError", _logMeta);

        if (_disposed || viewModel.IsStopping || sender is not RemoteScreen rs) return;

        viewModel.OnAuthError(rs);
    }

    private void OnConnect(object sender, EventArgs e)
    {
        if (_disposed) return;

        _rsLogger?.Debug("Connected.", _logMeta);
        _rsLogger?.SetAcceptableLevel(LogLevel.INFO);
        // With no Core yet, nothing is subscribed and no frames reach the view model.
        RsControl.Core?.EventsProvider.FrameBufferUpdated += viewModel.OnUpdate;
    }

    private async void OnDisconnect(object sender, EventArgs e)
    {
        _rsLogger?.Debug("Disconnected.", _logMeta);

        // Runs before the guard so the frame handler is removed on every disconnect, including
        // intentional ones.
        UnsubscribeFromFrameBufferUpdates();

        // No automatic reconnect while the view model is stopping or waiting to retry
        // authentication.
        if (_disposed || viewModel.IsStopping || viewModel.IsAuthenticationRetryPending) return;

        await viewModel.Reconnect(RsControl);
    }

    private async void OnError(object sender, ErrorEventArgs e)
    {
        if (_disposed || viewModel.IsStopping) return;

        _rsLogger?.Debug($"RsControl error: {e.Message}.", _logMeta);
        // The error is reported first, then the same control is reconnected.
        viewModel.ReportSessionError(e.Message);
        await viewModel.Reconnect(RsControl);
    }

    private void UnsubscribeFromFrameBufferUpdates()
    {
        // Removing a handler that was never added does nothing, so stop, disconnect and dispose
        // can all call this.
        RsControl.Core?.EventsProvider.FrameBufferUpdated -= viewModel.OnUpdate;
    }

    private void SetPixelFormat(Viewer.Data.BppType bpp)
    {
        RsControl.PixelFormat = bpp;
    }

    /// <summary>
    /// Chooses the auth scheme in two steps. With no password, no handled auth error and no step in
    /// progress, it tries no-auth and marks a two-step login. Otherwise it picks VNC auth, and then
    /// MS Logon II if that is also offered, which overrides it. For example, if both are offered
    /// the result is MS Logon II. If nothing matches, SelectedCapability stays unchanged.
    /// </summary>
    private static void OnTightAuthCapabilityRequested(object sender, RequestTightAuthCapabilityEventArgs e)
    {
        if (sender == null) return;
        var remoteScreen = (RemoteScreen)sender;
        var supportedTightAuthCapabilities = e.SupportedTightAuthCapabilities;

        if (!remoteScreen.AuthErrorProcessed && !remoteScreen.IsTwoStepsTightAuthProcessing && string.IsNullOrEmpty(remoteScreen.Password))
        {
            if (supportedTightAuthCapabilities.Contains(Viewer.Constants.TightSecurityTypes.TightNoAuthentication))
            {
                e.SelectedCapability = Viewer.Constants.TightSecurityTypes.TightNoAuthentication;
                remoteScreen.IsTwoStepsTightAuthProcessing = true;
            }
        }
        else
        {
            if (supportedTightAuthCapabilities.Contains(Viewer.Constants.TightSecurityTypes.TightVncAuthentication))
            {
                e.SelectedCapability = Viewer.Constants.TightSecurityTypes.TightVncAuthentication;
                remoteScreen.IsTwoStepsTightAuthProcessing = false;
            }

            if (supportedTightAuthCapabilities.Contains(Viewer.Constants.TightSecurityTypes.TightMsLogonIIAuthentication))
            {
                e.SelectedCapability = Viewer.Constants.TightSecurityTypes.TightMsLogonIIAuthentication;
                remoteScreen.IsTwoStepsTightAuthProcessing = false;
            }
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // The clipboard is turned off on every unload, even when no listeners were attached.
        ViewModel.ClipboardEnabled = false;
        if (!_screenPropertiesSubscribed) return;

        UnsubscribeToScreenProperty(RemoteDesktopControl.StateProperty, OnStateChanged);
        UnsubscribeToScreenProperty(RemoteDesktopControl.IsFileTransferAvailableProperty, OnFtAvailabilityChanged);
        UnsubscribeToScreenProperty(RemoteDesktopControl.RemoteDesktopNameProperty, OnRemoteDesktopNameChanged);
        UnsubscribeToScreenProperty(RemoteDesktopControl.ProtocolStringProperty, OnProtocolStringChanged);
        UnsubscribeToScreenProperty(RemoteDesktopControl.RemoteScreensProperty, OnRemoteScreensChanged);

        _screenPropertiesSubscribed = false;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again after an Unloaded, so the flag keeps listeners from being added
        // twice.
        if (_screenPropertiesSubscribed) return;

        SubscribeToScreenProperty(RemoteDesktopControl.StateProperty, OnStateChanged);
        SubscribeToScreenProperty(RemoteDesktopControl.IsFileTransferAvailableProperty, OnFtAvailabilityChanged);
        SubscribeToScreenProperty(RemoteDesktopControl.RemoteDesktopNameProperty, OnRemoteDesktopNameChanged);
        SubscribeToScreenProperty(RemoteDesktopControl.ProtocolStringProperty, OnProtocolStringChanged);
        SubscribeToScreenProperty(RemoteDesktopControl.RemoteScreensProperty, OnRemoteScreensChanged);

        _screenPropertiesSubscribed = true;
        // The clipboard is enabled only when input is not ignored.
        ViewModel.ClipboardEnabled = !ViewModel.IgnoreInput;
    }

    /// <summary>
    /// Reads DataContext again on each use and throws if it is null or not the expected view model.
    /// </summary>
    private Torteza.ViewModels.RemoteScreenViewModel ViewModel =>
        DataContext as Torteza.ViewModels.RemoteScreenViewModel ?? throw new InvalidOperationException("Invalid DataContext");

    private void SubscribeToScreenProperty(DependencyProperty prop, EventHandler handler)
    {
        // Listeners added through a descriptor keep the handler alive until they are removed, so
        // each add here must be matched by the remove in Unloaded or Dispose.
        var descriptor = DependencyPropertyDescriptor.FromProperty(prop, typeof(RemoteScreen));
        descriptor.AddValueChanged(RsControl, handler);
    }

    private void UnsubscribeToScreenProperty(DependencyProperty prop, EventHandler handler)
    {
        var descriptor = DependencyPropertyDescriptor.FromProperty(prop, typeof(RemoteScreen));
        descriptor.RemoveValueChanged(RsControl, handler);
    }

    private void OnStateChanged(object sender, EventArgs e)
    {
        if (_disposed || viewModel.IsStopping) return;

        // Hides the Authenticating state of the no-auth first step, unless an error is already
        // shown.
        if (RsControl.State == Viewer.Data.ViewerState.Authenticating
            && RsControl.IsTwoStepsTightAuthProcessing
            && ViewModel.Error == string.Empty)
            return;

        // A bare AuthenticationError with no error text is not copied to the view model;
        // OnAuthenticationError handles it instead.
        if (RsControl.State == Viewer.Data.ViewerState.AuthenticationError
            && ViewModel.Error == string.Empty)
            return;

        if (RsControl.State == Viewer.Data.ViewerState.ConnectionError)
            RsControl.IsTwoStepsTightAuthProcessing = false;

        ViewModel.ViewerState = RsControl.State;
    }

    private void OnRemoteDesktopNameChanged(object sender, EventArgs e)
    {
        ViewModel.SetRemoteDesktopName(RsControl.RemoteDesktopName);
    }

    private void OnProtocolStringChanged(object sender, EventArgs e)
    {
        ViewModel.ProtocolString = RsControl.ProtocolString;
    }

    private void OnRemoteScreensChanged(object sender, EventArgs e)
    {
        if (sender == null) return;
        var remoteScreens = ((RemoteDesktopControl)sender)?.RemoteScreens;
        if (remoteScreens == null) return;

        // Reselects the display used last time, if the new screen list still has it with a
        // non-zero width.
        var remoteScreen = remoteScreens.Find(screen => screen.Id == ViewModel.LastDisplayId);
        if (remoteScreen != null && remoteScreen.Rectangle.Width != 0)
        {
            RsControl.SelectRemoteScreenCommand.Execute(remoteScreen);
        }
    }

    private void OnFtAvailabilityChanged(object sender, EventArgs e)
    {
        ViewModel.IsFileTransferAvailable = RsControl.IsFileTransferAvailable;
    }

    public void Dispose()
    {
        if (_disposed) return;

        _disposed = true;

        // All handlers are removed before the view model and the control are disposed, so neither
        // calls back into disposed objects.
        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;

        viewModel.Starting -= OnStarting;
        RsControl.Captured -= viewModel.Capture;
        RsControl.AuthenticationError -= OnAuthenticationError;
        RsControl.Connect -= OnConnect;
        RsControl.TightAuthCapabilityRequested -= OnTightAuthCapabilityRequested;
        RsControl.Disconnect -= OnDisconnect;
        RsControl.Error -= OnError;

        UnsubscribeFromFrameBufferUpdates();

        if (_screenPropertiesSubscribed)
        {
            UnsubscribeToScreenProperty(RemoteDesktopControl.StateProperty, OnStateChanged);
            UnsubscribeToScreenProperty(RemoteDesktopControl.IsFileTransferAvailableProperty, OnFtAvailabilityChanged);
            UnsubscribeToScreenProperty(RemoteDesktopControl.RemoteDesktopNameProperty, OnRemoteDesktopNameChanged);
            UnsubscribeToScreenProperty(RemoteDesktopControl.ProtocolStringProperty, OnProtocolStringChanged);
            UnsubscribeToScreenProperty(RemoteDesktopControl.RemoteScreensProperty, OnRemoteScreensChanged);
            _screenPropertiesSubscribed = false;
        }

        // State is saved before the view model is disposed.
        viewModel.SaveState();
        viewModel.Dispose();
        viewModel.Stopping -= OnStopping;

        RsControl.Dispose();
        DataContext = null;
    }
}
