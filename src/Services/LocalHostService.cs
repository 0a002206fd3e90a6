/*
 * Starts, stops, installs and removes the local agent executable, either as a Windows service or
 * as a standalone application, by launching the binary with command-line switches. Service state
 * lives in static flags that a timer refreshes every 500 ms from the service controller. The start
 * and stop paths also run that check directly before polling the flags until they change or the
 * timeout passes. Application state is read from a named mutex instead. Blocking work runs on the
 * thread pool through ExecuteTask, which logs and rethrows errors other than unrequested
 * cancellations.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace Torteza.Services
{
    public class LocalHostService : ILocalHostService
    {
        private static readonly ILogger Logger = LogManager.GetLogger(nameof(LocalHostService));

        /// <summary>
        /// Name of the mutex whose presence isApplicationStarted takes to mean the application is
        /// running.
        /// </summary>
        private const string TvncMutexName = @"udstationApplication";
        /// <summary>
        /// Service name passed to ServiceController in the status check.
        /// </summary>
        private const string ServiceNamesServiceName = @"udstation";

        /// <summary>
        /// Static, so these flags are shared by every instance; CheckServiceStatus writes them
        /// through the property setters.
        /// </summary>
        private static bool _installed;
        private static bool _started;

        private readonly string _path;

        private static Timer _timer;

        private static string UdstationBinaryName => "udagent.exe";
        private static string UdstationBinaryShortName => "udagent";

        public static string LocalHostAppPath
        {
            get
            {
                string path = null;

                path = Environment.GetEnvironmentVariable("UDAGENT_DIR");

                if (path == null || !path.EndsWith("\\") || !File.Exists(path + UdstationBinaryName))
                    path = (Environment.Is64BitOperatingSystem ? "x64" : "x86") + @"\";

                var fileName = path + UdstationBinaryName;
                return fileName;
            }
        }

        public LocalHostService()
        {
            // Runs the first status check after 100 ms and then repeats it every 500 ms on a pool
            // thread.
            _timer = new Timer(CheckServiceStatus, null, 100, 500);
        }

        /// <summary>
        /// IsServiceInstalled is set to true before Status is read, so if reading Status throws,
        /// the catch clauses reset it to false. An exception whose message contains "not found"
        /// clears both flags silently; any other exception clears them too and is traced.
        /// </summary>
        private void CheckServiceStatus(object state)
        {
            try
            {
                using (var remoteServiceController = new ServiceController(ServiceNamesServiceName))
                {
                    if (remoteServiceController.ServiceName != ServiceNamesServiceName)
                        Logger.Trace("names differs");

                    IsServiceInstalled = true;
                    // Any status other than Running, including pending states, counts as not
                    // started.
                    IsServiceStarted = (remoteServiceController.Status == ServiceControllerStatus.Running);
                }
            }
            catch (Exception e) when (e.Message.Contains("not found"))
            {
                IsServiceInstalled = false;
                IsServiceStarted = false;
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Check service status exception");
                IsServiceInstalled = false;
                IsServiceStarted = false;
            }
        }

        public event Action<string> StateChanged;

        /// <summary>
        /// Any exception from the start path is logged and turned into false, so callers see a
        /// failure instead of an error; forceRestart only affects service mode.
        /// </summary>
        public async Task<bool> StartLocalHostAsync(bool serviceMode, int timeout, bool forceRestart = false)
        {
            bool res;

            try
            {
                if (serviceMode)
                {
                    res = await StartServiceAsync(timeout, forceRestart);
                }
                else
                {
                    res = await StartApplicationAsync(timeout);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error StartLocalHost");
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Kills every process with the agent's short name; a failure on one process is logged and
        /// the loop moves on, and the result is always true.
        /// </summary>
        public async Task KillLocalHostProcess() => await ExecuteTask(() =>
        {
            foreach (var p1 in Process.GetProcessesByName(UdstationBinaryShortName))
            {
                try
                {
                    p1.Kill();
                }
                catch (Exception ex)
                {
                    Logger.Error("Error KillLocalHostProcess: " + ex.Message);
                }
            }
            return true;
        });

        private async Task<bool> StartServiceAsync(int timeout, bool forceRestart = false)
        {
            Logger.Info("Starting localhost service....");

            bool res = await ExecuteTask(() =>
            {
                // Without forceRestart a running service is left alone; with it the service is
                // reinstalled and started even if it is already running.
                if (!forceRestart && IsServiceStarted)
                {
                    Logger.Warn("Service already started");
                    return true;
                }

                // A nonzero result means the launcher exited with an error code, could not be
                // started, or its result could not be read.
                var resStart = ReinstallAndStartService();
                if (resStart != 0)
                    return false;

                // Refreshes the flags at once instead of waiting up to 500 ms for the timer.
                CheckServiceStatus(null);

                Logger.Info("Waiting for the service start...");
                // The counter grows by 25 for each 25 ms delay, so a timeout of 3000 allows about
                // 120 polls; the timer is what flips IsServiceStarted during this wait.
                for (int i = 0; !IsServiceStarted; i += 25)
                {
                    if (i >= timeout)
                    {
                        Logger.Info($"Service can not start for the specified time: {timeout}");
                        return false;
                    }
                    Task.Delay(25).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                return true;
            });
            return res;
        }

        private async Task<bool> StartApplicationAsync(int timeout)
        {
            Logger.Info("Starting localhost application...");

            bool res = await ExecuteTask(() =>
            {
                // Application mode has no install step; the mutex check alone decides whether a
                // launch is needed.
                if (IsApplicationStarted)
                {
                    Logger.Warn("Application already started");
                    return true;
                }

                // Returns 0 as soon as the process is launched, without waiting for it to exit.
                var resStart = StartApplication();
                if (resStart != 0)
                    return false;

                // Polls until the launched agent's mutex appears.
                for (int i = 0; !IsApplicationStarted; i += 25)
                {
                    if (i >= timeout)
                    {
                        Logger.Info($"Station application can not start for the specified time: {timeout}");
                        return false;
                    }
                    Logger.Info("Waiting for the application start...");
                    Task.Delay(25).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                return true;
            });
            return res;
        }

        /// <summary>
        /// Throws InvalidOperationException when the target is not running; with currentId null the
        /// interpolated address ends in a bare slash.
        /// </summary>
        public void ConnectToDispatcher(bool serviceMode, string dispatcherAddress, uint? currentId = null, string token = null)
        {
            Logger.Info("Connecting localhost to dispatcher...");

            string arguments;
            if (serviceMode)
            {
                if (!IsServiceStarted)
                {
                    throw new InvalidOperationException("Service not started");
                }
                arguments = $"-controlservice -dispatch {dispatcherAddress}/{currentId}";
            }
            else
            {
                if (!IsApplicationStarted)
                {
                    throw new InvalidOperationException("Application not started");
                }
                arguments = $"-controlapp -dispatch {dispatcherAddress}/{currentId}";
            }

            Logger.Info("Running localhost with '" + arguments + "' from path: " + LocalHostAppPath);
            // The control process is disposed right away, without waiting for its exit code.
            Process.Start(LocalHostAppPath, arguments)?.Dispose();
        }

        /// <summary>
        /// In application mode a stopped agent makes the method return early; in service mode the
        /// warning is logged and the stop still proceeds.
        /// </summary>
        public async Task StopLocalHostAsync(bool forService, int timeout, bool onExit)
        {
            Logger.Info("Stopping localhost...");

            if (forService && !IsServiceStarted)
            {
                Logger.Warn("Localhost service already stopped");
            }

            if (!forService && !IsApplicationStarted)
            {
                Logger.Warn("Localhost application already stopped");
                return;
            }

            await ExecuteTask(() =>
            {
                // StateChanged is raised on a pool thread inside ExecuteTask.
                StateChanged?.Invoke(Properties.Resources.Stopping);

                // The bool result is not returned to the caller; only the log line records it.
                var res = StopServer(forService, timeout, onExit);
                if(forService)
                    Logger.Info($"Service stop called, result {res}");
                else
                    Logger.Info($"Apllication stop called, result {res}");
                return res;
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Read fresh on every access; nothing is cached.
        /// </summary>
        public bool IsApplicationStarted => isApplicationStarted();

        /// <summary>
        /// The setter logs only on transitions, so the 500 ms timer does not repeat the message on
        /// every tick.
        /// </summary>
        public bool IsServiceInstalled
        {
            get { return _installed; }
            set
            {
                if (_installed != value)
                {
                    if(_installed)
                        Logger.Info("Service uninstalled");
                    else
                        Logger.Info("Service installed");
                    _installed = value;
                }
            }
        }

        public bool IsServiceStarted 
        {
            get { return _started; }
            set 
            {
                if (_started != value)
                {
                    if (_started)
                        Logger.Info("Service stoped");
                    else
                        Logger.Info("Service started");
                    _started = value;
                }
            }
        }

        /// <summary>
        /// Returns false if the stop command fails or the state does not clear within the timeout.
        /// The application path ignores the return value of StopApplicationProcess and relies on
        /// the mutex poll.
        /// </summary>
        private bool StopServer(bool forService, int timeout, bool onExit = false)
        {
            Logger.Info("Stopping localhost from path: " + LocalHostAppPath);

            if (forService)
            {
                var resStop = StopServiceProcess();
                if (resStop != 0)
                    return false;

                CheckServiceStatus(null);

                // Waits for the timer or the refresh above to clear IsServiceStarted.
                for (int i = 0; IsServiceStarted; i += 25)
                {
                    if (i >= timeout)
                    {
                        Logger.Error($"Localhost can not stop for the specified time: {timeout}");
                        return false;
                    }

                    Logger.Info("Waiting for the localhost stop...");
                    Task.Delay(25).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
            else
            {
                StopApplicationProcess();

                for (int i = 0; IsApplicationStarted; i += 25)
                {
                    if (i >= timeout)
                    {
                        Logger.Error($"Localhost can not stop for the specified time: {timeout}");
                        return false;
                    }
                    Logger.Info("Waiting for the localhost stop...");
                    Task.Delay(25).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }

            // Unless the app is exiting, a fixed 1.5 s pause follows a confirmed stop.
            if (!onExit)
                Task.Delay(1500).ConfigureAwait(false).GetAwaiter().GetResult();

            return true;
        }

        /// <summary>
        /// Returns false only when the remove command fails; if the installed flag has not cleared
        /// by the timeout, that is logged and true is still returned.
        /// </summary>
        public async Task<bool> UninstallService(int timeout, bool onExit)
        {
            Logger.Info("Uninstalling service from path: " + LocalHostAppPath);

            return await ExecuteTask(() =>
            {
                StateChanged?.Invoke(Properties.Resources.Uninstalling);

                var resStop = RemoveService();
                if (resStop != 0)
                {
                    Logger.Error("Error service uninstall...");
                    return false;
                }

                Logger.Trace("Waiting for the localhost service uninstall...");

                for (int i = 0; IsServiceInstalled; i += 25)
                {
                    if (i >= timeout)
                    {
                        Logger.Info($"Localhost service can not be uninstalled for the specified time: {timeout}");
                        break;
                    }
                    Task.Delay(100).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                if (!onExit)
                    Task.Delay(1500).ConfigureAwait(false).GetAwaiter().GetResult();

                return true;
            }).ConfigureAwait(false);
        }

        private bool ReloadServerConfig(bool forService, int timeout)
        {
            Logger.Info("Reloading localhost config from path: " + LocalHostAppPath);
            Process p;
            if (forService)
            {
                p = Process.Start(LocalHostAppPath, "-controlservice -reload");
            }
            else
            {
                p = Process.Start(LocalHostAppPath, "-controlapp -reload");
            }

            var result = p.WaitForExit(timeout);
            if (!result)
                throw new InvalidOperationException($"Localhost reload process can not be completed for the specified time: {timeout}");

            return result;
        }

        /// <summary>
        /// Runs func on the thread pool. A TaskCanceledException whose token was not cancelled is
        /// logged and yields default(T), which is false for bool. An AggregateException is logged
        /// once per flattened inner exception and rethrown, and any other exception is logged and
        /// rethrown.
        /// </summary>
        private async Task<T> ExecuteTask<T>(Func<T> func)
        {
            T result = default(T);
            try
            {
                result = await Task.Run(func).ConfigureAwait(false);
            }
            catch (TaskCanceledException ex)
                when (!ex.CancellationToken.IsCancellationRequested)
            {
                Logger.Info(ex);
            }
            catch (AggregateException ex)
            {
                var innerExceptions = ex.Flatten().InnerExceptions;
                foreach (var innerEx in innerExceptions)
                {
                    Logger.Error(innerEx, "Error executing task. Inner exception:");
                }
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error running task");
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns -1 when the process is null or an exception occurs, and the exit code once the
        /// process has exited. It returns 0 when the process is still running after the wait, so a
        /// slow launcher counts as success. Callers pass 9999999 ms, about 2.8 hours.
        /// </summary>
        private static int parseProcessResult(Process p, string where, int timeout = 100)
        {
            try
            {
                if (p == null){
                    Logger.Info("Can't " + where + " service.");
                    return -1;
                }

                // A wait that runs out is only logged; execution continues to the HasExited check.
                if (!p.WaitForExit(timeout))
                {
                    Logger.Info($"Can't {where} service for {timeout} ms timeout");
                }

                if (p.HasExited)
                {
                    if(p.ExitCode != 0)
                        Logger.Info($"Can't {where} service, ExitCode: {p.ExitCode}");

                    return p.ExitCode;
                }

                return 0;
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Error parsing exit code of " + where + " service process");
            }

            return -1;
        }

        private static int RemoveService()
        {
            Logger.Info("Remove service process at: '" + LocalHostAppPath + "'");
            // using var keeps the process alive until parseProcessResult has read the exit code,
            // then disposes it.
            using var p = Process.Start(LocalHostAppPath, "-remove");
            return parseProcessResult(p, "remove", 9999999);
        }

        private static int StartService()
        {          
            Logger.Info("Start service process at:'" + LocalHostAppPath + "'");
            using var p = Process.Start(LocalHostAppPath, "-start");
            return parseProcessResult(p, "start", 9999999);
        }

        private static int ReinstallAndStartService()
        {
            Logger.Info("Install and start service process at: '" + LocalHostAppPath + "'");
            using var p = Process.Start(LocalHostAppPath, "-reinstall -start");
            return parseProcessResult(p, "install and start", 9999999);
        }

        private static int StopServiceProcess()
        {
            Logger.Info("Stop service process at: '" + LocalHostAppPath + "'");
            using var p = Process.Start(LocalHostAppPath, "-stop");
            return parseProcessResult(p, "stop", 9999999);
        }

        private static int StartApplication()
        {
            Logger.Info("Start application process at: '" + LocalHostAppPath + "'");
            try
            {
                // Disposing the Process object releases only the handle; the launched agent keeps
                // running.
                using var p = Process.Start(LocalHostAppPath, "-station");
                if (p == null)
                {
                    Logger.Error("Can't start application process.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't start application process.");
                return -1;
            }

            return 0;
        }

        private static int StopApplicationProcess()
        {
            Logger.Info("Stop application process at: '" + LocalHostAppPath + "'");
            try
            {
                // Asks the running agent to shut down through a separate control invocation, and
                // returns 0 once that invocation launches.
                using var p = Process.Start(LocalHostAppPath, "-controlapp -shutdown");
                if (p == null)
                {
                    Logger.Info("Can't stop application process.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't stop application process.");
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Checks for the agent's named mutex. It is only opened, never created, so a starting
        /// agent always finds the name free.
        /// </summary>
        private static bool isApplicationStarted()
        {
            try
            {
                // An existing mutex means another process holds the name, which means the agent
                // is running.
                if (Mutex.TryOpenExisting(TvncMutexName, out var mutex))
                {
                    // Only the local handle is closed; the agent's own mutex stays in place.
                    mutex.Dispose();
                    return true;
                }
            }
            catch (Exception)
            {

            }
            // Reached both when no mutex exists and when opening it threw.
            return false;
        }
    }
}
