// Stand-in for the vendor's remote-viewer SDK (not available): the viewer's log levels.
namespace GlavSoft.RemoteCoreSDK;

public enum LogLevel
{
    Off,
    Info,
    Verbose,
    INFO = Info,
    VERBOSE = Verbose,
}
