/*
 * Checks AppConfig's commutator address rules, Dispatcher address normalisation,
 * SessionsRepository's one-per-host reads with encrypted passwords, and RemoteHostService's
 * create, find, update and remove over RemoteHostRepository, each against the fresh database that
 * DatabaseTest sets up.
 */
using LiteDB;
using Torteza.Data;
using Torteza.Encryption;
using Torteza.Persistence;
using Torteza.Services;

namespace Torteza.Tests;

[Collection("Database")]
public class OptionsAndStorageTests : DatabaseTest
{
    [Fact]
    public void DefaultCommutatorFollowsTheLicenseAndOwnAddressesAreNormalised()
    {
        // While the default commutator is in use, the address follows IsLicensed: port 8442 when
        // unlicensed, 8443 when licensed.
        var config = new AppConfig();
        Assert.Equal("wss://localhost:8442", config.Dispatcher.Address);
        config.IsLicensed = true;
        Assert.Equal("wss://localhost:8443", config.Dispatcher.Address);

        config.UseDefaultCommutator = false;
        config.Dispatcher = new Dispatcher("rtc://commutator.test:7000");
        Assert.Equal("ws://commutator.test:7000", config.Dispatcher.Address);
        Assert.Throws<UriFormatException>(() => new Dispatcher(""));
        Assert.Equal("wss://commutator.test:443/rtc", new Dispatcher("commutator.test/rtc").FullAddress);
        Assert.Equal("ws://commutator.test:443", new Dispatcher("ws://commutator.test:443").FullAddress);
    }

    [Fact]
    public void SessionsAreReadOnePerHostWithPasswordsEncryptedAtRest()
    {
        var encryptor = new PasswordEncryptor();
        var repository = new SessionsRepository(encryptor);
        var start = new DateTime(2026, 1, 1);
        // Sessions share Created and differ only in Connected, so the third upsert is the newest
        // one for host 111.
        RemoteHostSession Session(uint id, string password, int minutes) => new()
        {
            RemoteHost = new RemoteHost { ConnectionId = id, Password = password },
            Created = start,
            Connected = start.AddMinutes(minutes)
        };

        repository.UpsertSession(Session(111, "one", 1));
        repository.UpsertSession(Session(222, "two", 2));
        repository.UpsertSession(Session(111, "one again", 3));

        // The three upserts read back as two sessions, one per ConnectionId, and host 111 has the
        // newer password.
        var sessions = repository.GetLastNUniqSessions(10).ToList();
        Assert.Equal(2, sessions.Count);
        Assert.Equal("one again", sessions.Single(s => s.RemoteHost.ConnectionId == 111).RemoteHost.Password);

        // The raw collection is read to check storage at rest: the plain password is absent and
        // the encryptor's output for it is present, which needs Encrypt to give the same result
        // for equal input.
        using (var db = DbProvider.Get())
        {
            var stored = db.GetCollection<RemoteHostSession>().FindAll().Select(s => s.RemoteHost.Password).ToList();
            Assert.DoesNotContain("one again", stored);
            Assert.Contains(encryptor.Encrypt("one again"), stored);
        }

        repository.RemoveSessions(new[] { sessions.Single(s => s.RemoteHost.ConnectionId == 222) });
        Assert.Single(repository.GetLastNUniqSessions(10));
    }

    [Fact]
    public void RemoteHostsAreCreatedFoundUpdatedAndRemoved()
    {
        var repository = new RemoteHostRepository();
        var service = new RemoteHostService(repository);

        // CreateHost returns whether it created a host and the id; a second call with the same
        // address and ConnectionId returns the existing id.
        var (created, id) = service.CreateHost(new RemoteHost { Address = "office.test", ConnectionId = 555 });
        Assert.True(created);
        Assert.Equal(id, service.CreateHost(new RemoteHost { Address = "office.test", ConnectionId = 555 }).Id);

        var host = service.GetHost("office.test", 555);
        host.Alias = "office";
        service.UpdateHost(host);
        service.SetRemoteDesktopName("OFFICE-PC", "office.test", 555);
        // A new service over the same repository sees the alias and the desktop name, so both
        // updates were written to the repository; EnsureHost on an existing pair returns that
        // pair's id.
        var stored = new RemoteHostService(repository).GetHost("office.test", 555);
        Assert.Equal("office", stored.Alias);
        Assert.Equal("OFFICE-PC", stored.RemoteDesktopName);
        Assert.Equal(id, new RemoteHostService(repository).EnsureHost("office.test", 555).Id);

        // Removal by id empties both the lookup and the repository.
        service.RemoveHost(id);
        Assert.Null(service.GetHost("office.test", 555));
        Assert.Empty(repository.GetAll());
    }
}
