// Stand-in for the vendor's remote-viewer SDK (not available): an IViewerLogger that hands lines on to NLog.
using RemoteCore.Viewer.Core.Loggers;

namespace GlavSoft.RemoteCoreSDK.Extensions.Loggers.NLog;

public class NLogLogger : IViewerLogger
{
    private readonly global::NLog.Logger _logger;
    private volatile LogLevel _level;

    public NLogLogger(LogLevel level, string name)
    {
        _level = level;
        _logger = global::NLog.LogManager.GetLogger(name);
    }

    public void Debug(string message, LogMetaInformation meta)
    {
        if (_level != LogLevel.Verbose)
        {
            return;
        }

        var source = meta?.Source;
        var text = string.IsNullOrEmpty(source) ? message : source + ": " + message;
        _logger.Debug(meta?.Exception, text);
    }

    public void SetAcceptableLevel(LogLevel level)
    {
        _level = level;
    }
}
