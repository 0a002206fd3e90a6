/*
 * Builds the NLog configuration for file logging: one rule routes every level from Trace to Fatal
 * for every logger through a bounded async queue to a single file target. The log directory lives
 * in a static field that defaults to Torteza\logs under the user's application data folder.
 * GetDefaultConfiguration may overwrite it from logDir or from the directory of filePath, and that
 * change persists for later calls and for LogPath. Files are named by date plus an optional
 * postfix unless an explicit filePath is given.
 */
using System;
using System.IO;

using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;

using Environment = System.Environment;

namespace Torteza.Logging;

internal static class LoggerProvider
{
    private const string DirPath = @"Torteza\logs";

    /// <summary>
    /// Not readonly, because GetDefaultConfiguration reassigns it.
    /// </summary>
    private static string FullDirPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DirPath);

    /// <summary>
    /// Gives the NLog variable forward slashes, e.g. C:\Data\Torteza\logs becomes
    /// C:/Data/Torteza/logs.
    /// </summary>
    private static string FormattedPath => FullDirPath.Replace(@"\", "/");
    public static string LogPath => FullDirPath;

    /// <summary>
    /// Get the default logging configuration.
    /// </summary>
    /// <returns>The default logging configuration.</returns>
    /// <param name="fileNamePostfix">File name postfix.</param>
    /// <param name="filePath">File path.</param>
    /// <param name="logDir">
    /// Directory of log files. %APPDATA%\Torteza\logs by default.
    /// </param>
    public static LoggingConfiguration GetDefaultConfiguration(
        string? fileNamePostfix = null, string? filePath = null, string? logDir = null)
    {
        if (!String.IsNullOrEmpty(logDir))
        {
            FullDirPath = logDir;
        }

        // This runs after the logDir check, so when both are given the directory of filePath wins.
        if (!String.IsNullOrEmpty(filePath))
        {
            string? dirName = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part, so FullDirPath is left unchanged and the
            // name is used as given.
            if (!String.IsNullOrEmpty(dirName))
            {
                if (!Directory.Exists(dirName))
                    Directory.CreateDirectory(dirName);
                FullDirPath = dirName;
            }
        }

        LoggingConfiguration config = new();
        // Set after the overrides so ${var:logdir} holds the directory chosen above.
        config.Variables["logdir"] = FormattedPath;

        // Produces one file per day, e.g. postfix "_svc" gives ${var:logdir}/${shortdate}_svc.log;
        // a null postfix concatenates as empty.
        string fileNamePattern = @"${var:logdir}/${shortdate}" + fileNamePostfix + ".log";
        if (!String.IsNullOrEmpty(filePath))
        {
            // An explicit filePath replaces the whole pattern, so fileNamePostfix is ignored.
            fileNamePattern = filePath;
        }

        FileTarget fileTarget = new()
        {
            Name = "file",
            FileName = fileNamePattern,
            Header = "------------------------------${newline}" +
                "Process:    ${processname}${newline}" +
                "Version:    ${assembly-version}${newline}" +
                "Start time: ${time}${newline}" +
                "Machine:    ${windows-identity}${newline}" +
                "------------------------------${newline}" +
                "${newline}" +
                "${pad:padding=-14:inner=Time}|" +
                "${pad:padding=-7:inner=ProcId}|" +
                "${pad:padding=-1:inner=ThrID}|" +
                "${pad:padding=-7:inner=Level}|" +
                "${pad:padding=-45:inner=Logger}|" +
                "${pad:padding=0:inner=Message}",
            Footer = "------------Logging finished on ${time:universalTime=True}-------------\n",
            KeepFileOpen = true,
            Layout = "${time} | " +
                "${pad:padding=-3:inner=${processid}} | " +
                "${pad:padding=-3:inner=${threadid}} | " +
                "${pad:padding=-5:inner=${level}} | " +
                "${pad:padding=-43:inner=${logger}} | " +
                "${message} " +
                // exceptions are very detailed by default. The first  2 levels should be enough
                "${onexception:${newline}${exception:format=ToString:maxInnerExceptionLevel=2:innerFormat=ToString}}",
            ConcurrentWrites = false
        };

        // Holds up to 5000 queued events; when the queue is full, the logging thread blocks
        // instead of dropping events.
        AsyncTargetWrapper fileTargetWrapper = new()
        {
            WrappedTarget = fileTarget,
            QueueLimit = 5000,
            OverflowAction = AsyncTargetWrapperOverflowAction.Block
        };
        LoggingRule loggingRule = new("defaultRule");
        // Every level is enabled, so this rule itself does no level filtering.
        loggingRule.EnableLoggingForLevels(LogLevel.Trace, LogLevel.Fatal);
        loggingRule.Targets.Add(fileTargetWrapper);
        loggingRule.LoggerNamePattern = "*";
        config.LoggingRules.Add(loggingRule);

        return config;
    }
}
