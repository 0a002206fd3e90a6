/*
 * Mutable value type that carries a flat set of local host settings as plain auto-properties with
 * no logic. The settings cover HTTP, HTTPS and RFB listeners, ports, authentication and password
 * strings, input blocking, logging, query prompts, the tray icon, TCP dispatcher reconnect
 * behaviour and video capture options. Because it is a struct, it is copied on assignment and when
 * passed by value, so a change made to a copy does not reach the original. Its default value has
 * every bool false, every int 0 and every string null.
 */
namespace Torteza.Data;

public struct LocalHostConfig
{
  public bool AcceptHttpConnections { get; set; }
  public bool AcceptHttpsConnections { get; set; }
  public bool AcceptRfbConnections { get; set; }
  public bool AllowLoopback { get; set; }
  public bool AlwaysShared { get; set; }
  public bool BlockLocalInput { get; set; }
  public bool BlockRemoteInput { get; set; }
  public bool ConnectToRdp { get; set; }
  /// <summary>
  /// Password strings are stored exactly as given; nothing in this type encodes or checks them.
  /// </summary>
  public string ControlPassword { get; set; }
  public string DisconnectAction { get; set; }
  public bool DisconnectClients { get; set; }
  public bool EnableFileTransfers { get; set; }
  public string ExtraPorts { get; set; }
  public bool GrabTransparentWindows { get; set; }
  /// <summary>
  /// Ports, timeouts and intervals are plain ints with no range check here.
  /// </summary>
  public int HttpPort { get; set; }
  public string HttpsCertPath { get; set; }
  public string HttpsPrivKeyPath { get; set; }
  public int IdleTimeout { get; set; }
  public string IpAccessControl { get; set; }
  public string JSViewerPath { get; set; }
  public bool LocalInputPriority { get; set; }
  public int LocalInputPriorityTimeout { get; set; }
  public string LogFileDir { get; set; }
  public string LogFileName { get; set; }
  public int LogLevel { get; set; }
  public bool LoopbackOnly { get; set; }
  public bool NeverShared { get; set; }
  public string Password { get; set; }
  public string PasswordViewOnly { get; set; }
  public int PollingInterval { get; set; }
  public bool QueryAcceptOnTimeout { get; set; }
  public bool QueryLocalUser { get; set; }
  public int QueryTimeout { get; set; }
  public bool RemoveWallpaper { get; set; }
  public bool RepeatControlAuthentication { get; set; }
  public string RfbAuth { get; set; }
  public string RfbHost { get; set; }
  public int RfbPort { get; set; }
  public bool SaveLogToAllUsersPath { get; set; }
  public bool ShowTrayIcon { get; set; }
  public bool TcpDispatcherConnectOnStartup { get; set; }
  public int TcpDispatcherConnectRetriesNum { get; set; }
  public bool TcpDispatcherMaintainConnection { get; set; }
  public int TcpDispatcherReconnectTimeout { get; set; }
  public bool UseControlAuthentication { get; set; }
  public bool UseD3D { get; set; }
  public bool UseHttpAuthentication { get; set; }
  public bool UseLongPassword { get; set; }
  public bool UseMirrorDriver { get; set; }
  public bool UseVncAuthentication { get; set; }
  public string VideoClassNames { get; set; }
  public int VideoRecognitionInterval { get; set; }
  public string VideoRects { get; set; }
}
