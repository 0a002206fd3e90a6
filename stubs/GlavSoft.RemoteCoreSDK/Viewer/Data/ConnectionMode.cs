// Stand-in for the vendor's remote-viewer SDK (not available): how the viewer reaches the remote side.
namespace GlavSoft.RemoteCoreSDK.Viewer.Data;

public enum ConnectionMode
{
    Device,
}
