// Stand-in for the vendor's remote-viewer SDK (not available): the logger interface the viewer writes to.
using GlavSoft.RemoteCoreSDK;

namespace RemoteCore.Viewer.Core.Loggers;

public interface IViewerLogger
{
    void Debug(string message, LogMetaInformation meta);
}
