// Stand-in for the vendor's remote-viewer SDK (not available): one monitor of the remote desktop.
using System.Windows;

namespace GlavSoft.RemoteCoreSDK.Viewer;

public class RemoteScreenInfo
{
    public RemoteScreenInfo(int id, Rect rectangle)
    {
        Id = id;
        Rectangle = rectangle;
    }

    public int Id { get; }

    public Rect Rectangle { get; }
}
