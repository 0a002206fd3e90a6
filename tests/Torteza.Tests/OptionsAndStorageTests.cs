using LiteDB;
using Torteza.Converters;
using Torteza.Data;
using Torteza.Encryption;
using Torteza.Persistence;
using Torteza.Services;

namespace Torteza.Tests;

[Collection("Database")]
public class OptionsAndStorageTests : DatabaseTest
{
    /// <summary>
    /// What ApplyOptions does for -H and -p, read back from a new repository as the next start
    /// would.
    /// </summary>
    [Fact]
    public void CommutatorAndPasswordOptionsAreStored()
    {
        var repository = new SingleEntryRepository<AppConfig>();
        var config = repository.GetData();
        Assert.Equal("wss://localhost:8442", config.Dispatcher.Address);

        var encryptor = new PasswordEncryptor();
        config.UseDefaultCommutator = false;
        config.Dispatcher.Address = "commutator.test";
        config.LocalHostPassword = encryptor.Encrypt("s3cret");
        repository.UpdateData(config);

        var stored = new SingleEntryRepository<AppConfig>().GetData();
        Assert.False(stored.UseDefaultCommutator);
        Assert.Equal("wss://commutator.test", stored.Dispatcher.Address);
        Assert.Equal("wss://commutator.test:443", stored.Dispatcher.FullAddress);
        Assert.NotEqual("s3cret", stored.LocalHostPassword);
        Assert.Equal("s3cret", encryptor.Decrypt(stored.LocalHostPassword));
    }

    [Fact]
    public void DefaultCommutatorFollowsTheLicenseAndOwnAddressesAreNormalised()
    {
        var config = new AppConfig();
        Assert.Equal("wss://localhost:8442", config.Dispatcher.Address);
        config.IsLicensed = true;
        Assert.Equal("wss://localhost:8443", config.Dispatcher.Address);

        config.UseDefaultCommutator = false;
        config.Dispatcher = new Dispatcher("rtc://commutator.test:7000");
        Assert.Equal("ws://commutator.test:7000", config.Dispatcher.Address);
        Assert.Throws<UriFormatException>(() => new Dispatcher(""));
    }

    [Fact]
    public void ConnectIdsAreReadWithOrWithoutHyphens()
    {
        Assert.Equal(123456789u, "123-456-789".ToUint());
        Assert.Equal(123456789u, "123456789".ToUint());
        Assert.Null("12a".ToUint());
        Assert.Null("".ToUint());
        Assert.Equal("123-456-789", "123456789".Hyphenate());
        Assert.Equal("1-234", "1234".Hyphenate());
        Assert.Equal("12-345-678", new RemoteHost { ConnectionId = 12345678 }.ToString());
    }

    [Fact]
    public void SessionsAreReadNewestFirstOnePerHostWithPasswordsEncryptedAtRest()
    {
        var encryptor = new PasswordEncryptor();
        var repository = new SessionsRepository(encryptor);
        var start = new DateTime(2026, 1, 1);
        RemoteHostSession Session(uint id, string password, int minutes) => new()
        {
            RemoteHost = new RemoteHost { ConnectionId = id, Password = password },
            Created = start,
            Connected = start.AddMinutes(minutes)
        };

        repository.UpsertSession(Session(111, "one", 1));
        repository.UpsertSession(Session(222, "two", 2));
        repository.UpsertSession(Session(111, "one again", 3));

        var sessions = repository.GetLastNUniqSessions(10).ToList();
        Assert.Equal(new uint?[] { 111, 222 }, sessions.Select(s => s.RemoteHost.ConnectionId));
        Assert.Equal("one again", sessions[0].RemoteHost.Password);

        using (var db = DbProvider.Get())
        {
            var stored = db.GetCollection<RemoteHostSession>().FindAll().Select(s => s.RemoteHost.Password).ToList();
            Assert.DoesNotContain("one again", stored);
            Assert.Contains(encryptor.Encrypt("one again"), stored);
        }

        repository.RemoveSessions(new[] { sessions[1] });
        Assert.Single(repository.GetLastNUniqSessions(10));
    }

    [Fact]
    public void RemoteHostsAreCreatedFoundUpdatedAndRemoved()
    {
        var repository = new RemoteHostRepository();
        var service = new RemoteHostService(repository);

        var (created, id) = service.CreateHost(new RemoteHost { Address = "office.test", ConnectionId = 555 });
        Assert.True(created);
        Assert.Equal(id, service.CreateHost(new RemoteHost { Address = "office.test", ConnectionId = 555 }).Id);

        var host = service.GetHost("office.test", 555);
        host.Alias = "office";
        service.UpdateHost(host);
        service.SetRemoteDesktopName("OFFICE-PC", "office.test", 555);
        var stored = new RemoteHostService(repository).GetHost("office.test", 555);
        Assert.Equal("office", stored.Alias);
        Assert.Equal("OFFICE-PC", stored.RemoteDesktopName);
        Assert.Equal(id, new RemoteHostService(repository).EnsureHost("office.test", 555).Id);

        service.RemoveHost(id);
        Assert.Null(service.GetHost("office.test", 555));
        Assert.Empty(repository.GetAll());
    }
}
