/*
 * Checks how LicenseService turns a trial file and three licence stores into trial, restriction
 * and licence state, and what the notifications bar and session service do with that state. Each
 * test writes trial.dat into its own temporary folder. It then builds a LicenseService over a
 * database store and one in-memory store that serves as both the registry and file stores. The
 * database and _otherStore outlive any single service, so a second service built in the same test
 * sees what the first one stored.
 */
using System.Globalization;
using System.IO;
using Torteza.Data;
using Torteza.Data.State;
using Torteza.License;
using Torteza.Models;
using Torteza.Persistence;
using Torteza.Properties;
using Torteza.Services;
using Torteza.Updates;
using Torteza.ViewModels;

namespace Torteza.Tests;

[Collection("Database")]
public class LicenseTests : DatabaseTest
{
    /// <summary>
    /// One instance is passed as both the registry and the file store, so a test can read back what
    /// activation wrote and a restarted service finds the same text.
    /// </summary>
    private readonly MemoryLicenseStore _otherStore = new();

    /// <summary>
    /// The round-trip "o" format in invariant culture keeps the text parseable on any machine
    /// culture; a negative count gives a time in the future.
    /// </summary>
    private static string DaysAgo(int days) => DateTime.Now.AddDays(-days).ToString("o", CultureInfo.InvariantCulture);

    private LicenseService StartedDaysAgo(int days) => WithTrialFile(DaysAgo(days));

    private LicenseService WithTrialFile(string text)
    {
        var trialFile = Path.Combine(Folder, "trial.dat");
        File.WriteAllText(trialFile, text);
        return new LicenseService(new DatabaseLicenseStore(new SingleEntryRepository<LicenseString>()),
            _otherStore, _otherStore, new TrialStore(trialFile));
    }

    private static NotificationsBarViewModel Bar(ILicenseService license) => new(license,
        new SingleEntryRepository<UpdatingData>(), new VersionsInfoProvider(),
        new UpdatesProvider(new VersionsInfoProvider(), "http://localhost:1/"), new RecordingRegionManager());

    [Fact]
    public void RunningTrialShowsTheDaysLeft()
    {
        // Ten days elapsed and 20 left imply a 30-day trial, with the end counted from today's
        // date rather than from the start time.
        var license = StartedDaysAgo(10);

        Assert.True(license.LicenseInfo.IsTrial);
        Assert.False(license.LicenseInfo.IsLicensed);
        Assert.False(license.LicenseInfo.IsRestricted);
        Assert.Equal(DateTime.Today.AddDays(20), license.LicenseInfo.TrialPeriodEnd);
        Assert.Equal(string.Format(Resources.LicenseTrialFormat_2, 20, DateTime.Today.AddDays(20)),
            Bar(license).NotificationBarText);
    }

    [Fact]
    public void ExpiredTrialRestrictsAndStopsSessions()
    {
        // 31 days is one past the 30-day period implied by the running-trial case, so the trial is
        // over.
        var license = StartedDaysAgo(31);
        Assert.True(license.LicenseInfo.IsRestricted);
        Assert.Equal(Resources.TrialExpired_0, Bar(license).NotificationBarText);

        var regions = new RecordingRegionManager();
        var sessions = new SessionService(new SessionsRepository(new Torteza.Encryption.PasswordEncryptor()),
            regions, license, new SingleEntryRepository<AppConfig>());
        // The request is well formed, so the empty navigation list and empty history below can
        // only come from the restriction stopping RunSession.
        sessions.RunSession(new RunSessionRequest(new AppConfig().Dispatcher, "123-456-789", 123456789));

        Assert.Empty(regions.Requests);
        Assert.Empty(sessions.GetRecentSessions(10));
    }

    [Fact]
    public void TheFirstStartIsKeptOnceRecorded()
    {
        var trialFile = Path.Combine(Folder, "kept", "trial.dat");
        var first = new TrialStore(trialFile).FirstStart;
        Assert.Equal(first, new TrialStore(trialFile).FirstStart);
    }

    [Fact]
    public void UnreadableFutureOrSetBackTrialHasEnded()
    {
        // These are three ways the trial counts as ended: text that isn't a date, a start in the
        // future, and a valid start followed by a later line in the future, as when the clock was
        // set back.
        Assert.True(WithTrialFile("not a date").LicenseInfo.IsRestricted);
        Assert.True(WithTrialFile(DaysAgo(-1)).LicenseInfo.IsRestricted);
        Assert.True(WithTrialFile(DaysAgo(10) + "\n" + DaysAgo(-1)).LicenseInfo.IsRestricted);
    }

    [Fact]
    public void EnteredLicenseIsKeptButNotAccepted()
    {
        var license = StartedDaysAgo(31);
        var changes = new List<LicenseInfo>();
        license.LicenseChanged += changes.Add;
        // JSON licence data followed by a signature that cannot be verified; the data parses, as
        // the StationId read after restart shows, but verification fails.
        const string text = "{\"StationId\": 42, \"Owner\": \"Test\"}SIGNATURE";

        // Text without a JSON part is rejected with a fixed message and raises no LicenseChanged,
        // because the single event checked below belongs to the parseable text.
        Assert.Equal("The license text is not valid.", license.Activate("no license here"));
        var message = license.Activate(text);

        Assert.Contains("cannot verify", message);
        Assert.False(license.LicenseInfo.IsLicensed);
        Assert.True(license.LicenseInfo.IsRestricted);
        // The raw text is stored in the database store and in the memory store, even though the
        // licence is not accepted.
        Assert.Equal(text, Assert.Single(changes).Data.Raw);
        Assert.Equal(text, new DatabaseLicenseStore(new SingleEntryRepository<LicenseString>()).GetLicenseData());
        Assert.Equal(text, _otherStore.Data);

        // A fresh service over the same stores loads the kept data, so StationId 42 survives a
        // restart while IsLicensed stays false.
        var restarted = StartedDaysAgo(31);
        Assert.Equal(42, restarted.LicenseInfo.Data.StationId);
        Assert.False(restarted.LicenseInfo.IsLicensed);
    }
}
