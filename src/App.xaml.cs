using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using CommandLine;
using CommandLine.Text;
using Newtonsoft.Json;
using NLog;
using Prism.Ioc;
using Prism.Unity;
using Torteza.Data;
using Torteza.Data.State;
using Torteza.Encryption;
using Torteza.Exceptions;
using Torteza.License;
using Torteza.Logging;
using Torteza.Models;
using Torteza.Persistence;
using Torteza.Services;
using Torteza.Services.LocalHostControl;
using Torteza.Updates;
using Torteza.ViewModels;
using Torteza.ViewModels.Settings;
using Torteza.Views;
using GlavSoft.UI.WPF.MVVM;
using Torteza.Converters;

namespace Torteza
{
    /// <summary>
    /// Command-line switches parsed in OnStartup. Opposing switches are not rejected. ApplyOptions
    /// applies them in a fixed order, so -s overrides -t and -d runs after -a.
    /// </summary>
    class Options
    {
        [Option('a', "enable-access", HelpText = "Enable access.")]
        public bool EnableAccess { get; set; }

        [Option('d', "disable-access", HelpText = "Disable access.")]
        public bool DisableAccess { get; set; }

        [Option('H', "host", HelpText = "Set commutator host address, disable using of demo commutator.")]
        public string CommutatorHost { get; set; }

        [Option('c', "config", HelpText = "Path to config file.")]
        public string ConfigPath { get; set; }

        [Option('l', "log", HelpText = "Full path to log file.")]
        public string LogPath { get; set; }

        [Option('L', "log-dir", HelpText = "Path to log directory.")]
        public string LogDir { get; set; }

        [Option('t', "application-mode", HelpText = "Temporarily access mode.")]
        public bool Application { get; set; }

        [Option('s', "service-mode", HelpText = "Permanent access mode.")]
        public bool Service { get; set; }

        [Option('p', "password", HelpText = "Set permanent mode access password.")]
        public string Password { get; set; }

        [Option('C', "connect", HelpText = "Connect to station with ID.")]
        public string Id { get; set; }

        [Option('P', "connect-password", HelpText = "Password for connect option.")]
        public string ConnectPassword { get; set; }

        [Option('e', "exit", HelpText = "Exit after options set.", Default = false)]
        public bool Exit { get; set; }

        /// <summary>
        /// Shown when parsing fails. Startup then carries on with _options left null, so every
        /// option read uses ?. and falls back to stored config.
        /// </summary>
        public static void DisplayHelp<T>(ParserResult<T> result, IEnumerable<Error> errs)
        {
            var helpText = HelpText.AutoBuild(result, h => HelpText.DefaultParsingErrorsHandler(result, h), e => e);
            var text = helpText.ToString();
            MessageBox.Show(text);
        }
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(App));
        private static GlobalExceptionHandler _globalExceptionHandler;
        private static Options _options;
        private Mutex mutex_;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpModuleName);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        private const int SW_RESTORE = 9;

        /// <summary>
        /// The static constructor runs before any App member is used, so the native libraries are
        /// loaded from the x64 or x86 subfolder first. LoadLibrary results are not checked, so a
        /// missing file is not reported here.
        /// </summary>
        static App()
        {
            // vcruntime140_1.dll is loaded only in 64-bit processes.
            if (Environment.Is64BitProcess) {
                var dllName = "vcruntime140_1.dll";
                var runtimePath = Path.Combine(
                    AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "x64", dllName);

                LoadLibrary(runtimePath);
            }

            var libraryName = "rtcadapter.dll";
            var appDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            var OsDir = Environment.Is64BitProcess ? "x64" : "x86";
            var filePath = Path.Combine(appDirectory, OsDir, libraryName);
            LoadLibrary(filePath);
        }

        /// <summary>
        /// Gives each extra running instance its own log file suffix. A lone instance gets none. If
        /// the process list can't be read, the unsuffixed configuration is used.
        /// </summary>
        private static void SetupLogging(string logPath, string logDir)
        {
            int tortezaProcessCount;
            try {
                var currentProcessName = "Torteza";
                tortezaProcessCount = System.Diagnostics.Process.GetProcessesByName(currentProcessName).Length;
            }
            catch (Exception ex) {
                // Logging is configured before the error is written so that it can be recorded.
                LogManager.Configuration = LoggerProvider.GetDefaultConfiguration(null, logPath, logDir);
                Logger.Error(ex, "Setup logging error");
                return;
            }

            if (tortezaProcessCount > 1) {
                const int ProcessNameOffset = 1;
                // The count includes this process. With 3 processes running this one gets "_2",
                // with 2 it gets "_1".
                var processIx = tortezaProcessCount - ProcessNameOffset;
                var processIxStr = $"_{processIx}";
                LogManager.Configuration = LoggerProvider.GetDefaultConfiguration(processIxStr, logPath, logDir);
            }
            else {
                LogManager.Configuration = LoggerProvider.GetDefaultConfiguration(null, logPath, logDir);
            }
        }

        /// <summary>
        /// Order matters. The database is initialized before any repository is used, and
        /// ApplyOptions resolves services, so everything it needs is registered above it.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            DbProvider.Init(_options?.ConfigPath);
            containerRegistry.RegisterSingleton<ISessionsRepository, SessionsRepository>();
            containerRegistry.RegisterSingleton<IRemoteHostRepository, RemoteHostRepository>();
            containerRegistry.RegisterSingleton<ISessionService, SessionService>();
            containerRegistry.RegisterSingleton<IRemoteHostService, RemoteHostService>();
            RegisterSettingSections(containerRegistry);
            containerRegistry.RegisterSingleton<ILicenseService, LicenseService>();
            containerRegistry.RegisterSingleton<IVersionsInfoProvider, VersionsInfoProvider>();
            containerRegistry.RegisterSingleton<IDatabaseLicenseStore, DatabaseLicenseStore>();
            containerRegistry.RegisterSingleton<IRegistryLicenseStore, RegistryLicenseStore>();
            containerRegistry.RegisterSingleton<IFileLicenseStore, FileLicenseStore>();
            containerRegistry.RegisterSingleton<IUpdatesProvider, UpdatesProvider>();
            containerRegistry.RegisterSingleton<ILogLevelProvider, LogLevelProvider>();
            containerRegistry.RegisterSingleton<IDialogServiceExt, DialogServiceExt>();
            containerRegistry.RegisterSingleton<ILocalHost, LocalHost>();
            containerRegistry.RegisterSingleton<IApplicationStateKeeper, ApplicationStateKeeper>();
            containerRegistry.RegisterSingleton<IPasswordEncryptor, PasswordEncryptor>();
            RegisterSingleEntryRepos(containerRegistry);

            ApplyOptions();

            containerRegistry.RegisterForNavigation<StartPage>(nameof(StartPage));
            containerRegistry.RegisterForNavigation<RemoteScreenView>("RemoteScreen");
            containerRegistry.RegisterForNavigation<Settings>(nameof(Settings));
            containerRegistry.RegisterForNavigation<NotRegisteredStubView>(nameof(NotRegisteredStubView));
            containerRegistry.RegisterDialog<NotificationDialog, NotificationDialogViewModel>();

            var config = Container.Resolve<ISingleEntryRepository<AppConfig>>().GetData();
            // The global log threshold comes from stored config, read after ApplyOptions has saved
            // any changes.
            LogManager.GlobalThreshold = LogLevelProvider.AppLevel(config.DiagnosticModeLevel);
        }

        private static void RegisterSettingSections(IContainerRegistry containerRegistry)
        {
            // The named registrations let several ISideSectionViewModel singletons coexist, keyed
            // by type name.
            void RegisterSection<T>()
                where T : ISideSectionViewModel
            {
                var t = typeof(T);
                containerRegistry.RegisterSingleton(
                    typeof(ISideSectionViewModel),
                    t,
                    t.Name);
            }

            RegisterSection<CommonSettingsSectionViewModel>();
            RegisterSection<AccessSettingsSectionViewModel>();
            RegisterSection<LicenseKeySectionViewModel>();
            RegisterSection<AboutSectionViewModel>();
        }

        private static void RegisterSingleEntryRepos(IContainerRegistry containerRegistry)
        {
            // One singleton repository per stored entry type. TEntry needs a parameterless
            // constructor.
            void RegisterSingleEntryRepo<TEntry>()
                where TEntry : class, new()
            {
                containerRegistry
                    .RegisterSingleton<ISingleEntryRepository<TEntry>, SingleEntryRepository<TEntry>>();
            }

            RegisterSingleEntryRepo<VersionData>();
            RegisterSingleEntryRepo<UpdatingData>();
            RegisterSingleEntryRepo<LicenseString>();
            RegisterSingleEntryRepo<AppConfig>();
            RegisterSingleEntryRepo<ApplicationState>();
        }

        /// <summary>
        /// Writes options into stored config, then runs one-off actions. Each change is saved at
        /// once, so -H and -s/-t already apply to -a in the same run.
        /// </summary>
        private void ApplyOptions()
        {
            var configRepo = Container.Resolve<ISingleEntryRepository<AppConfig>>();
            var config = configRepo.GetData();

            if (!string.IsNullOrEmpty(_options?.CommutatorHost)) {
                config.UseDefaultCommutator = false;
                config.Dispatcher.Address = _options.CommutatorHost;
                configRepo.UpdateData(config);
            }

            if (!string.IsNullOrEmpty(_options?.Password)) {
                var pwdEnc = Container.Resolve<IPasswordEncryptor>();
                config.LocalHostPassword = string.IsNullOrEmpty(_options.Password)
                    ? string.Empty
                    : pwdEnc.Encrypt(_options.Password);
                configRepo.UpdateData(config);
            }

            if (_options?.Application == true) {
                config.LocalHostServiceMode = false;
                configRepo.UpdateData(config);
            }

            if (_options?.Service == true) {
                config.LocalHostServiceMode = true;
                configRepo.UpdateData(config);
            }

            if (_options?.EnableAccess == true) {
                // enable access.
                var host = Container.Resolve<ILocalHost>();
                var serviceMode = config.LocalHostServiceMode;
                var pwdEnc = Container.Resolve<IPasswordEncryptor>();
                var dispatcher = config.Dispatcher;
                var password = pwdEnc.Decrypt(config.LocalHostPassword);
                var permitAccessQueryLocalUser = config.QueryLocalUser;
                // The communicator is started only when the default commutator is not used.
                var startCommunicator = !config.UseDefaultCommutator;
                var cts = new CancellationTokenSource();
                var licenseService = Container.Resolve<ILicenseService>();
                // With no license data, an empty string rather than null is passed to
                // Access.Enable.
                var licenseData = licenseService?.LicenseInfo?.Data?.Raw;

                if (string.IsNullOrEmpty(licenseData)) {
                    Logger.Info("no license data");
                    licenseData = "";
                }

                Task.Run(() => Access.Enable(
                    serviceMode,
                    dispatcher,
                    licenseData,
                    password,
                    permitAccessQueryLocalUser,
                    startCommunicator,
                    host,
                    _ => { },
                    cts.Token)).Wait();
            }

            if (_options?.DisableAccess == true) {
                // disable access.
                var host = Container.Resolve<ILocalHost>();
                var serviceMode = config.LocalHostServiceMode;
                Task.Run(() => Access.Disable(serviceMode, host)).Wait();
            }

            if (!string.IsNullOrEmpty(_options?.Id)) {
                // When ToUint yields null, the connect option is skipped without a message.
                var id = _options.Id.ToUint();
                if (id != null) {
                    var password = null as string;

                    if (!string.IsNullOrEmpty(_options?.ConnectPassword)) {
                        password = _options.ConnectPassword;
                    }

                    var dispatcher = config.Dispatcher;
                    // The request carries the ID both as a hyphenated string and as a number.
                    var request = new RunSessionRequest(
                        dispatcher,
                        id.ToString()?.Hyphenate(),
                        id,
                        password,
                        null,
                        null);

                    Logger.Info($"RemoteHostConnect command. Dispatcher: {dispatcher}. RemoteHostConnect ID: {id}");

                    var sessionService = Container.Resolve<ISessionService>();
                    sessionService.RunSession(request);
                }
            }

            // Exit is checked last so all other options are applied first.
            if (_options?.Exit == true) {
                // exit without showing UI.
                Current.Shutdown(0);
            }
        }

        /// <summary>
        /// Copies the current license state into config, writing only when it changed.
        /// </summary>
        private void SelectCommutatorByLicense()
        {
            var licenseService = Container.Resolve<ILicenseService>();
            var isLicensed = licenseService.LicenseInfo.IsLicensed;
            var configRepo = Container.Resolve<ISingleEntryRepository<AppConfig>>();
            var config = configRepo.GetData();

            if (config.IsLicensed != isLicensed) {
                config.IsLicensed = isLicensed;
                configRepo.UpdateData(config);
            }
        }

        protected override Window CreateShell() => Container.Resolve<Shell>();

        /// <summary>
        /// The mutex is created owned and kept in mutex_ for the process lifetime, so the name
        /// stays taken. A second instance restores and focuses the first one's window, asks to shut
        /// down with code 0 and returns false, so its startup goes no further.
        /// </summary>
        private bool CheckSingleInstance()
        {
            const string MutexName = "GlavSoft.Torteza.Mutex";
            mutex_ = new Mutex(true, MutexName, out var isNewInstance);

            if (isNewInstance == false) {
                // already another instance is running.
                // show running instance window.
                var current = System.Diagnostics.Process.GetCurrentProcess();
                var processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);

                foreach (var process in processes) {
                    // Ignore the current process
                    if (process.Id != current.Id) {
                        // Only a process with a main window can be brought to front.
                        if (process.MainWindowHandle != IntPtr.Zero) {
                            // Set the real intance to foreground window.
                            ShowWindowAsync(process.MainWindowHandle, SW_RESTORE);
                            // Restore first, then bring to front. Only the first matching process
                            // with a main window is used.
                            SetForegroundWindow(process.MainWindowHandle);
                            break;
                        }
                    }
                }

                Current.Shutdown(0);
            }

            return isNewInstance;
        }

        /// <summary>
        /// Logging needs the log paths, so it is set up after parsing. base.OnStartup runs
        /// RegisterTypes and thus ApplyOptions. The state keeper and license check need the
        /// container, so they come after it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!CheckSingleInstance())
                return;

            var parser = new CommandLine.Parser(with => with.HelpWriter = null);
            var parserResult = parser.ParseArguments<Options>(e.Args);
            parserResult
                .WithParsed(opts => _options = opts)
                .WithNotParsed(errs => Options.DisplayHelp(parserResult, errs));

            SetupLogging(_options?.LogPath, _options?.LogDir);
            _globalExceptionHandler = new GlobalExceptionHandler(this, Logger);
            Logger.Info("Starting application");
            Logger.Info(
                $"Is 64bit process: {Environment.Is64BitProcess}. Is 64bit OS: {Environment.Is64BitOperatingSystem}. OSVersion: {Environment.OSVersion}");
            base.OnStartup(e);
            Logger.Info("OnStartup is processed. Starting application state keeper");
            var stateKeeper = Container.Resolve<IApplicationStateKeeper>();
            stateKeeper.StartKeeper();
            SelectCommutatorByLicense();
        }

        /// <summary>
        /// Window state is backed up before sessions are saved. Open sessions are the
        /// RemoteScreenView tabs in the ShellTabs region. Each one's DataContext must be a
        /// RemoteScreenViewModel, or Cast throws.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // A second instance stops before the container is built and has nothing to save.
            if (Container == null) {
                base.OnExit(e);
                return;
            }

            Logger.Info("Closing application. Saving main window state");
            var stateKeeper = Container.Resolve<IApplicationStateKeeper>();
            stateKeeper.BackupState();

            Logger.Info("Closing application. Saving open sessions configurations");
            var regManager = Container.Resolve<Prism.Regions.IRegionManager>();
            var openSessions = regManager.Regions["ShellTabs"].Views
                .OfType<RemoteScreenView>()
                .Select(rs => rs.DataContext)
                .Cast<RemoteScreenViewModel>();

            foreach (var session in openSessions) {
                Logger.Info($"Saving {session} configuration");
                session.SaveState();
            }

            // Stop local host service for save last state.
            var host = Container.Resolve<ILocalHost>();
            var svc = host.ConnectionService;

            try {
                // The stop is started and not awaited. Any exception thrown here is ignored, so
                // exit still reaches base.OnExit.
                svc.StopLocalHostAsync(false, true);
            }
            catch (Exception) {
            }

            base.OnExit(e);
        }
    }
}
