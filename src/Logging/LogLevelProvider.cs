/*
 * Translates the stored diagnostic mode into the log level each logging consumer expects: an NLog
 * level for the app, a RemoteCoreSDK level, an integer agent level and an unsigned level for
 * GetLibDataChannelLevel. The constructor reads the config once and caches the mode in a field,
 * which is refreshed whenever that config object raises PropertyChanged. Each getter maps the
 * cached value, so it reflects the latest setting without rereading the repository.
 */
using GlavSoft.RemoteCoreSDK;

using NLog;

using Torteza.Data;
using Torteza.Persistence;

using LogLevel = NLog.LogLevel;

namespace Torteza.Logging;

/// <summary>
/// Provider of log levels for all libraries.
/// </summary>
internal class LogLevelProvider : ILogLevelProvider
{
    private DiagnosticModeLevel _diagnosticModeLevel;

    public LogLevelProvider(ISingleEntryRepository<AppConfig> appConfigRepo)
    {
        AppConfig appSettings = appConfigRepo.GetData();
        _diagnosticModeLevel = appSettings.DiagnosticModeLevel;
        // Any property change re-copies the mode, not just a change to DiagnosticModeLevel, but
        // only on the instance GetData returned here.
        appSettings.PropertyChanged += (_, _) =>
            _diagnosticModeLevel = appSettings.DiagnosticModeLevel;
    }

    public static LogLevel AppLevel(DiagnosticModeLevel diagnosticModeLevel)
    {
        // Error and Warning both give Info, and Detail and Debug both give Debug; any other value
        // switches logging Off.
        return diagnosticModeLevel switch
        {
            DiagnosticModeLevel.Error or DiagnosticModeLevel.Warning => LogLevel.Info,
            DiagnosticModeLevel.Detail or DiagnosticModeLevel.Debug => LogLevel.Debug,
            _ => LogLevel.Off
        };
    }

    public LogLevel GetAppLevel()
    {
        return AppLevel(_diagnosticModeLevel);
    }

    public GlavSoft.RemoteCoreSDK.LogLevel GetSdkLevel()
    {
        return _diagnosticModeLevel switch
        {
            DiagnosticModeLevel.Error or DiagnosticModeLevel.Warning => GlavSoft.RemoteCoreSDK.LogLevel.Info,
            DiagnosticModeLevel.Detail or DiagnosticModeLevel.Debug => GlavSoft.RemoteCoreSDK.LogLevel.Verbose,
            _ => GlavSoft.RemoteCoreSDK.LogLevel.Off
        };
    }

    public int GetAgentLevel()
    {
        // Agent levels form a numeric scale, e.g. Warning gives 2 and Debug gives 9; unlisted
        // modes give 0.
        return _diagnosticModeLevel switch
        {
            DiagnosticModeLevel.Error => 1,
            DiagnosticModeLevel.Warning => 2,
            DiagnosticModeLevel.Detail => 6,
            DiagnosticModeLevel.Debug => 9,
            _ => 0
        };
    }

    public uint GetLibDataChannelLevel()
    {
        return _diagnosticModeLevel switch
        {
            DiagnosticModeLevel.Error => 2u,
            DiagnosticModeLevel.Warning => 3u,
            DiagnosticModeLevel.Detail => 5u,
            DiagnosticModeLevel.Debug => 6u,
            _ => 0u
        };
    }
}
