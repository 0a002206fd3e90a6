// Stand-in for the vendor's remote-viewer SDK (not available): pixel formats the viewer can request.
namespace GlavSoft.RemoteCoreSDK.Viewer.Data;

public enum BppType
{
    Bpp32,
    Bpp8,
}
