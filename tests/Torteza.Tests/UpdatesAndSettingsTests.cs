/*
 * Tests that update offers, settings navigation and settings resets behave as expected, with all
 * data read back from the database shared by the "Database" collection. A loopback HTTP server
 * answers every request with a fixed version JSON and counts the requests, so the update tests can
 * tell whether a notifications bar fetched at all. Each bar or repository is built anew, so a
 * later instance sees only what an earlier one persisted. The reset test relies on its call order:
 * sessions, hosts and a license are created first, then a partial reset and finally a full reset.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GlavSoft.UI.WPF.MVVM;
using Prism.Regions;
using Torteza.Data;
using Torteza.Data.State;
using Torteza.Encryption;
using Torteza.License;
using Torteza.Persistence;
using Torteza.Services;
using Torteza.Updates;
using Torteza.ViewModels;
using Torteza.ViewModels.Settings;

namespace Torteza.Tests;

[Collection("Database")]
public class UpdatesAndSettingsTests : DatabaseTest
{
    /// <summary>
    /// Built once per test instance and shared by the bars, the session service and the reset
    /// test's license activation.
    /// </summary>
    private readonly LicenseService _license;

    public UpdatesAndSettingsTests()
    {
        var memory = new MemoryLicenseStore();
        // The same memory store fills two constructor slots, and the trial file is kept under the
        // test's Folder.
        _license = new LicenseService(new DatabaseLicenseStore(new SingleEntryRepository<LicenseString>()),
            memory, memory, new TrialStore(Path.Combine(Folder, "trial.dat")));
    }

    /// <summary>
    /// Serves the update information on a loopback port and counts the requests.
    /// </summary>
    private sealed class UpdateInfoServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        public int Requests;

        public UpdateInfoServer(string version)
        {
            // Binding to port 0 makes the OS pick a free port, which is read back and released so
            // that HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/version.json";
            probe.Stop();
            _listener.Prefixes.Add(Address.Replace("version.json", ""));
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    // The count is read from the test thread, hence the interlocked increment.
                    Interlocked.Increment(ref Requests);
                    var body = Encoding.UTF8.GetBytes($"{{\"Version\": \"{version}\"}}");
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }

        public string Address { get; }

        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// Each call creates fresh repositories and providers, so one bar passes nothing to another
    /// except data already stored in the database.
    /// </summary>
    private NotificationsBarViewModel Bar(string address) => new(_license, new SingleEntryRepository<UpdatingData>(),
        new VersionsInfoProvider(), new UpdatesProvider(new VersionsInfoProvider(), address), new RecordingRegionManager());

    [Fact]
    public async Task NewerVersionIsOfferedUntilIgnoredOrPutOff()
    {
        using var server = new UpdateInfoServer("99.1");
        var bar = Bar(server.Address);

        bar.CheckUpdatesCommand.Execute(null);
        await Wait.Until(() => bar.ShouldShowUpdates);
        Assert.True(bar.IsShown);

        // Ignoring is expected to persist, because the new bar built below fetches 99.1 again but
        // must not offer it.
        bar.IgnoreUpdateCommand.Execute(null);
        Assert.False(bar.ShouldShowUpdates);
        var ignoring = Bar(server.Address);
        ignoring.CheckUpdatesCommand.Execute(null);
        // Waiting for the second request proves the ignoring bar did fetch, and the delay gives it
        // time to process the reply before the assertion.
        await Wait.Until(() => server.Requests == 2);
        await Task.Delay(200);
        Assert.False(ignoring.ShouldShowUpdates);

        // A higher version on a new server is still offered, so ignoring applies to 99.1 only.
        using var newer = new UpdateInfoServer("99.2");
        var later = Bar(newer.Address);
        later.CheckUpdatesCommand.Execute(null);
        await Wait.Until(() => later.ShouldShowUpdates);
        later.RemindLaterUpdateCommand.Execute(null);
        Assert.False(later.ShouldShowUpdates);
        // After "remind later", a fresh bar should not contact the server at all, so the request
        // count stays at 1.
        Bar(newer.Address).CheckUpdatesCommand.Execute(null);
        await Task.Delay(300);
        Assert.Equal(1, newer.Requests);
    }

    [Fact]
    public async Task NoUpdateWhenTheVersionIsNotNewerOrCannotBeRead()
    {
        using var server = new UpdateInfoServer("0.0.1");
        Assert.False((await new UpdatesProvider(new VersionsInfoProvider(), server.Address).GetUpdatesInfo(true)).HasUpdates);
        // Nothing listens on port 1, so the fetch fails; the provider then reports no update and a
        // null Info instead of throwing.
        var unreadable = await new UpdatesProvider(new VersionsInfoProvider(), "http://localhost:1/version.json").GetUpdatesInfo(false);
        Assert.False(unreadable.HasUpdates);
        Assert.Null(unreadable.Info);
    }

    private class Section(string title) : ISideSectionViewModel
    {
        public string Title { get; } = title;
    }

    [Fact]
    public void SettingsOpenAtTheNamedSection()
    {
        var sections = new ISideSectionViewModel[]
            { new Section("Common Settings"), new Section("Access Settings"), new Section("License Key"), new Section("About") };
        var settings = new SettingsViewModel(sections, new RecordingRegionManager());
        // A null section produces a context without the "SectionName" parameter.
        NavigationContext Open(string section) => new(new Uri("Settings", UriKind.Relative),
            section == null ? new NavigationParameters() : new NavigationParameters { { "SectionName", section } });

        Assert.Same(sections[0], settings.SelectedSection);
        settings.OnNavigatedTo(Open("License Key"));
        Assert.Same(sections[2], settings.SelectedSection);
        settings.OnNavigatedTo(Open("Access Settings"));
        Assert.Same(sections[1], settings.SelectedSection);
        // Neither an unknown name nor a missing parameter changes the selection, so Access
        // Settings stays selected.
        settings.OnNavigatedTo(Open("No Such Section"));
        settings.OnNavigatedTo(Open(null));
        Assert.Same(sections[1], settings.SelectedSection);
    }

    [Fact]
    public void UntickingTheDefaultCommutatorKeepsItAndTheOtherSettings()
    {
        var config = new SingleEntryRepository<AppConfig>();
        var stored = config.GetData();
        stored.LocalHostPassword = "encrypted";
        stored.LocalHostServiceMode = false;
        config.UpdateData(stored);
        var inUse = stored.Dispatcher.Address;

        // Only the setter runs here, so the other dependencies can stay null; it must save just
        // this flag and keep the seeded values.
        new CommonSettingsSectionViewModel(config, null, null, null).UseDefaultCommutator = false;

        var reread = new SingleEntryRepository<AppConfig>().GetData();
        Assert.False(reread.UseDefaultCommutator);
        Assert.Equal(inUse, reread.Dispatcher.Address);
        Assert.Equal("encrypted", reread.LocalHostPassword);
        Assert.False(reread.LocalHostServiceMode);
    }

    [Fact]
    public void ResetRestoresDefaultsAndFullResetForgetsSessionsButNotTheLicense()
    {
        var config = new SingleEntryRepository<AppConfig>();
        var sessions = new SessionService(new SessionsRepository(new PasswordEncryptor()), new RecordingRegionManager(),
            _license, config);
        var hosts = new RemoteHostRepository();
        // The same address and connection are added twice, and GetHost must still find it.
        hosts.CreateHost(new RemoteHost { Address = "office.test", ConnectionId = 1 });
        hosts.CreateHost(new RemoteHost { Address = "office.test", ConnectionId = 1 });
        var remoteHosts = new RemoteHostService(hosts);
        Assert.NotNull(remoteHosts.GetHost("office.test", 1));
        remoteHosts.EnsureHost("home.test", 2);
        Assert.NotNull(remoteHosts.GetHost("home.test", 2));
        var common = new CommonSettingsSectionViewModel(config, sessions, hosts, remoteHosts);
        common.DiagnosticModeLevel = DiagnosticModeLevel.Debug;
        common.Commutator = "commutator.test:9000";
        sessions.RunSession(new Torteza.Models.RunSessionRequest(config.GetData().Dispatcher, "1", 1));
        _license.Activate("{\"StationId\": 1}S");

        Assert.Equal("wss://commutator.test:9000", new SingleEntryRepository<AppConfig>().GetData().Dispatcher.Address);
        // A partial reset restores Warning diagnostics and the default commutator but leaves the
        // recent session in place.
        common.ResetSettings(false);
        Assert.Equal(DiagnosticModeLevel.Warning, new SingleEntryRepository<AppConfig>().GetData().DiagnosticModeLevel);
        Assert.True(config.GetData().UseDefaultCommutator);
        Assert.Single(sessions.GetRecentSessions(10));

        // A full reset also clears sessions and hosts, yet the activated license string read back
        // below survives it.
        common.ResetSettings(true);
        Assert.Empty(sessions.GetRecentSessions(10));
        Assert.Empty(hosts.GetAll());
        Assert.Null(remoteHosts.GetHost("office.test", 1));
        Assert.Equal("{\"StationId\": 1}S", new DatabaseLicenseStore(new SingleEntryRepository<LicenseString>()).GetLicenseData());
    }
}
