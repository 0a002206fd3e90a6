// Stand-in for the vendor's remote-viewer SDK (not available): events raised by the viewer engine.
namespace RemoteCore.Viewer.Core;

public class ViewerEventsProvider
{
    public event EventHandler FrameBufferUpdated;

    internal void RaiseFrameBufferUpdated()
    {
        FrameBufferUpdated?.Invoke(this, EventArgs.Empty);
    }
}
