// Stand-in for the vendor's remote-viewer SDK (not available): the viewer engine object, reduced to its events provider.
namespace RemoteCore.Viewer.Core;

public class ViewerCore
{
    public ViewerEventsProvider EventsProvider { get; } = new ViewerEventsProvider();
}
