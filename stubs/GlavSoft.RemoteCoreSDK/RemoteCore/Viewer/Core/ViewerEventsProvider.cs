// Stand-in for the vendor's remote-viewer SDK (not available): events raised by the viewer engine.
namespace RemoteCore.Viewer.Core;

public class ViewerEventsProvider
{
    // Never raised: this stand-in draws no frames.
    public event EventHandler FrameBufferUpdated;
}
