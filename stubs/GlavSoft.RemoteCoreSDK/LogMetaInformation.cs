// Stand-in for the vendor's remote-viewer SDK (not available): context attached to a log line.
namespace GlavSoft.RemoteCoreSDK;

public class LogMetaInformation
{
    public LogMetaInformation(string source, Exception exception)
    {
        Source = source;
        Exception = exception;
    }

    public string Source { get; }

    public Exception Exception { get; }
}
