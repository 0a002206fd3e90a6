/*
 * Exercises SessionService and the view models that use it (RecentSessionsViewModel,
 * RemoteScreenViewModel and ConnectionViewModel) on the fresh database. One LicenseService and one
 * RecordingRegionManager are shared across each test. Results are read back through a new
 * SessionService to show they reached the database rather than only memory. WebRTCStreamTests
 * needs no database and runs outside the collection, replacing the stream's native calls with
 * scripted ones.
 */
using System.IO;
using GlavSoft.UI.WPF.MVVM;
using Prism.Regions;
using Torteza.Data;
using Torteza.Encryption;
using Torteza.Extensions;
using Torteza.License;
using Torteza.Models;
using Torteza.Persistence;
using Torteza.Services;
using Torteza.ViewModels;

namespace Torteza.Tests;

[Collection("Database")]
public class SessionTests : DatabaseTest
{
    /// <summary>
    /// Shared by every SessionService made here, so navigation requests from all of them land in
    /// one list.
    /// </summary>
    private readonly RecordingRegionManager _regions = new();
    private readonly LicenseService _license;
    private readonly SessionService _sessions;

    public SessionTests()
    {
        var memory = new MemoryLicenseStore();
        // The trial file does not exist yet; the connection test's successful navigation shows the
        // licence built from it is not restricted.
        _license = new LicenseService(new DatabaseLicenseStore(new SingleEntryRepository<LicenseString>()),
            memory, memory, new TrialStore(Path.Combine(Folder, "trial.dat")));
        _sessions = NewSessionService();
    }

    private SessionService NewSessionService() => new(new SessionsRepository(new PasswordEncryptor()), _regions,
        _license, new SingleEntryRepository<AppConfig>());

    /// <summary>
    /// The display id is the number's decimal text, so the screen title for 555 is "555"; viewOnly
    /// is the argument that later becomes IgnoreInput.
    /// </summary>
    private static RunSessionRequest Request(uint id, bool? viewOnly = null, string password = null) =>
        new(new AppConfig().Dispatcher, id.ToString(), id, password, viewOnly, null);

    [Fact]
    public void RunSessionStoresTheSessionWithItsPassword()
    {
        _sessions.RunSession(Request(123456789, password: "pw"));

        var stored = Assert.Single(NewSessionService().GetRecentSessions(10));
        Assert.Equal(123456789u, stored.Session.RemoteHost.ConnectionId);
        Assert.Equal("pw", stored.Session.RemoteHost.Password);

        _sessions.RunSession(Request(123456789, password: "new"));
        // A request without a password keeps the stored one, so after "new" and then none, "new"
        // remains.
        _sessions.RunSession(Request(123456789));
        stored = Assert.Single(NewSessionService().GetRecentSessions(10));
        Assert.Equal("new", stored.Session.RemoteHost.Password);
        // Clone gives a separate Settings object; setting IgnoreInput on the clone leaves the
        // stored value null.
        stored.Session.RemoteHost.Clone().Settings.IgnoreInput = true;
        Assert.Null(stored.Session.RemoteHost.Settings.IgnoreInput);
    }

    [Fact]
    public void RecentSessionsAreListedNewestFirstRenamedAndRemoved()
    {
        _sessions.RunSession(Request(111));
        // The pause makes the second session strictly later, so the newest-first order below is
        // deterministic.
        Thread.Sleep(20);
        _sessions.RunSession(Request(222));
        var recent = new RecentSessionsViewModel(_sessions);
        var changes = 0;
        recent.PropertyChanged += (_, _) => changes++;

        Assert.Equal(new uint?[] { 222, 111 }, recent.RecentSessions.Select(s => s.Session.RemoteHost.ConnectionId));

        // Setting Alias on a list item writes through to the database.
        recent.RecentSessions.Last().Alias = "office";
        Assert.Equal("office", NewSessionService().GetSession(111).RemoteHost.Alias);

        // RemoveCommand takes a list of selected items and removes them from both the list and the
        // store.
        recent.RemoveCommand.Execute(new List<object> { recent.RecentSessions.Single(s => s.Session.RemoteHost.ConnectionId == 222) });
        Assert.Equal(new uint?[] { 111 }, recent.RecentSessions.Select(s => s.Session.RemoteHost.ConnectionId));
        Assert.Single(NewSessionService().GetRecentSessions(10));
        // Only events raised after subscription are counted, and the rename and the removal
        // together produce three.
        Assert.Equal(3, changes);
    }

    [Fact]
    public async Task RemoteScreenReportsAnUnreachableDataChannelStartsAgainAndSavesItsSwitches()
    {
        var request = Request(555, viewOnly: true);
        _sessions.RunSession(request);
        var screen = new RemoteScreenViewModel(_sessions, _license, null, _regions);
        var started = 0;
        screen.Starting += () => started++;

        var context = new NavigationContext(new Uri("RemoteScreen", UriKind.Relative),
            new NavigationParameters { { "RunRequest", request } });
        // No native data channel is reachable here, so OpenDataChannel returns null and sets a
        // non-empty Error, while IgnoreInput already reflects the view-only request.
        screen.OnNavigatedTo(context);
        Assert.Null(await screen.OpenDataChannel());

        Assert.Equal(1, started);
        Assert.Equal("555", screen.DisplayedTitle);
        Assert.True(screen.IgnoreInput);
        Assert.NotEqual(string.Empty, screen.Error);
        // The target match compares connection ids only, so a 555 request without viewOnly reuses
        // this screen and 556 does not.
        Assert.True(screen.IsNavigationTarget(new NavigationContext(null, new NavigationParameters { { "RunRequest", Request(555) } })));
        Assert.False(screen.IsNavigationTarget(new NavigationContext(null, new NavigationParameters { { "RunRequest", Request(556) } })));
        // Navigating to the same screen again raises Starting a second time.
        screen.OnNavigatedTo(context);
        Assert.Equal(2, started);

        // SaveState writes the screen's switches into the stored session: IgnoreInput true,
        // LowQuality false.
        screen.SaveState();
        screen.Dispose();

        var settings = NewSessionService().GetSession(555).RemoteHost.Settings;
        Assert.True(settings.IgnoreInput);
        Assert.False(settings.LowQuality);
    }

    [Fact]
    public void ConnectionViewModelConnectsOnlyToANumericId()
    {
        var config = new SingleEntryRepository<AppConfig>();
        var connection = new ConnectionViewModel(_sessions, _license, config,
            new Torteza.Services.LocalHostControl.LocalHost(config, new Torteza.Logging.LogLevelProvider(config)),
            new PasswordEncryptor(), null, _regions);

        // A non-numeric id disables both the flag and the command; the dashed form below is
        // accepted and parsed as 987654321.
        connection.ConnectId = "12a";
        Assert.False(connection.ConnectionEnabled);
        Assert.False(connection.ConnectCommand.CanExecute(null));

        connection.ConnectId = "987-654-321";
        connection.ViewOnly = true;
        connection.ConnectCommand.Execute(null);
        // Connecting navigates "ShellTabs" to "RemoteScreen" with the request under "RunRequest";
        // ViewOnly becomes IgnoreInput, and the dispatcher is the default one.
        var (region, target, parameters) = Assert.Single(_regions.Requests);
        Assert.Equal(("ShellTabs", "RemoteScreen"), (region, target));
        var request = parameters.GetValue<RunSessionRequest>("RunRequest");
        Assert.Equal(987654321u, request.RemoteHostConnectionId);
        Assert.True(request.IgnoreInput);
        Assert.Equal(new AppConfig().Dispatcher, request.Dispatcher);

        // SetSwitches loads the stored settings for the id: ConnectId is formatted back with
        // dashes, ViewOnly follows the unset IgnoreInput to false, and LowQuality becomes true.
        _sessions.GetSession(987654321).RemoteHost.Settings = new RemoteHostSettings { LowQuality = true };
        connection.SetSwitches(987654321);
        Assert.Equal("987-654-321", connection.ConnectId);
        Assert.False(connection.ViewOnly);
        Assert.True(connection.LowQuality);
    }
}

/// <summary>
/// WebRTCStream's read and write rules, with its native calls replaced through its own virtual
/// seams.
/// </summary>
public class WebRTCStreamTests
{
    /// <summary>
    /// Replaces the four native calls. IsOpenNative reports Open, CloseNative counts its calls,
    /// WriteNative records the requested slice, and ReadNative plays queued codes before queued
    /// data.
    /// </summary>
    private class ScriptedStream : WebRTCStream
    {
        public readonly Queue<byte[]> Incoming = new();
        public readonly Queue<long> ReadCodes = new();
        public readonly List<byte[]> Written = new();
        public bool Open = true;
        public int Closed;

        public ScriptedStream() : base("remote", "local", 7)
        {
        }

        protected override bool IsOpenNative() => Open;
        /// <summary>
        /// The first call returns 0 and leaves Closed at 1.
        /// </summary>
        protected override long CloseNative() => ++Closed - 1;
        protected override long WriteNative(byte[] data, ulong size)
        {
            Written.Add(data.Take((int)size).ToArray());
            return (long)size;
        }

        protected override long ReadNative(byte[] buffer, int offset, ulong size, bool blocking)
        {
            // Queued codes come first, so a read can be scripted as 0 (nothing yet), -1 or -5
            // before any data arrives.
            if (ReadCodes.Count > 0) return ReadCodes.Dequeue();
            if (Incoming.Count == 0) return 0;
            var data = Incoming.Dequeue();
            var count = Math.Min(data.Length, (int)size);
            Array.Copy(data, 0, buffer, offset, count);
            // A chunk larger than the requested size is split, and the remainder goes to the back
            // of the queue.
            if (count < data.Length) Incoming.Enqueue(data[count..]);
            return count;
        }
    }

    [Fact]
    public void ReadsWaitForDataThenDrainWhatIsReady()
    {
        var stream = new ScriptedStream();
        // The first native read returns 0, so the read waits, then takes the three bytes into
        // offset 2, leaving the rest of the buffer zero and Recieved at 3.
        stream.ReadCodes.Enqueue(0);
        stream.Incoming.Enqueue(new byte[] { 1, 2, 3 });
        var buffer = new byte[8];

        var read = stream.EndRead(stream.BeginRead(buffer, 2, 6, null, null));

        Assert.Equal(3, read);
        Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 0, 0, 0 }, buffer);
        Assert.Equal(3ul, stream.Recieved);

        // A code of -1 ends the read with 0 bytes. A code of -5 surfaces as IOException from
        // EndRead, and a second EndRead on the same result throws InvalidOperationException.
        stream.ReadCodes.Enqueue(-1);
        Assert.Equal(0, stream.EndRead(stream.BeginRead(buffer, 0, 8, null, null)));
        stream.ReadCodes.Enqueue(-5);
        var failed = stream.BeginRead(buffer, 0, 8, null, null);
        Assert.Throws<IOException>(() => stream.EndRead(failed));
        Assert.Throws<InvalidOperationException>(() => stream.EndRead(failed));
    }

    [Fact]
    public void WritesSendTheRequestedSliceAndFailWhenClosed()
    {
        var stream = new ScriptedStream();

        // Offset 1 and count 2 of {9,8,7,6} send exactly {8,7}.
        stream.EndWrite(stream.BeginWrite(new byte[] { 9, 8, 7, 6 }, 1, 2, null, null));
        Assert.Equal(new byte[] { 8, 7 }, Assert.Single(stream.Written));
        Assert.Equal(2ul, stream.Sent);
        // This write is left unfinished, so the next BeginWrite is refused: only one write may be
        // pending at a time.
        stream.BeginWrite(new byte[1], 0, 1, null, null);
        Assert.Throws<InvalidOperationException>(() => stream.BeginWrite(new byte[1], 0, 1, null, null));

        // On a closed stream the failure surfaces as IOException at EndWrite, and the synchronous
        // Write is not supported.
        var closed = new ScriptedStream { Open = false };
        Assert.Throws<IOException>(() => closed.EndWrite(closed.BeginWrite(new byte[1], 0, 1, null, null)));
        Assert.Throws<NotSupportedException>(() => closed.Write(new byte[1], 0, 1));
    }

    [Fact]
    public void DisposingDisconnectsOnceAndStopsReading()
    {
        var stream = new ScriptedStream();
        // The second Dispose does not call CloseNative again, so Closed stays at 1.
        stream.Dispose();
        stream.Dispose();

        Assert.Equal(1, stream.Closed);
        Assert.False(stream.CanRead);
        Assert.Throws<ObjectDisposedException>(() => stream.BeginRead(new byte[1], 0, 1, null, null));
    }
}
