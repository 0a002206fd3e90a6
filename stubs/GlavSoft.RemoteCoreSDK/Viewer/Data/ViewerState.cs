// Stand-in for the vendor's remote-viewer SDK (not available): the viewer's connection states.
namespace GlavSoft.RemoteCoreSDK.Viewer.Data;

public enum ViewerState
{
    Disconnected,
    Connecting,
    Authenticating,
    AuthenticationError,
    ConnectionError,
}
