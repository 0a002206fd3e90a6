// Stand-in for the vendor's remote-viewer SDK (not available): event data for viewer errors.
namespace GlavSoft.RemoteCoreSDK.Viewer;

public class ErrorEventArgs : EventArgs
{
    public ErrorEventArgs(string message)
    {
        Message = message;
    }

    public string Message { get; }
}
