/*
 * Drives the gate, the connection service, the configurator and Access over the pipe that
 * AgentPipeServer serves, then inspects the commands the server recorded. The server answers
 * queries 17, 25 and 18 with its JSON and does not record them. As a result, CommandsSoFar holds
 * only the other messages, such as 16 for configuration and 9 for the commutator connection, in
 * arrival order. Every test first waits for the connection history to be read, which shows the
 * pipe is connected, before making calls.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Torteza.Data;
using Torteza.Encryption;
using Torteza.License;
using Torteza.Logging;
using Torteza.Models;
using Torteza.Persistence;
using Torteza.Services;
using Torteza.Services.LocalHostControl;
using Torteza.Src.Data;
using Torteza.ViewModels;

namespace Torteza.Tests;

/// <summary>
/// The gate, the connection service, the configurator and Access against an agent pipe that the
/// test serves; the service pipe has one name, so these run with the database tests, one at a time.
/// </summary>
[Collection("Database")]
public class LocalHostTests : DatabaseTest
{
    /// <summary>
    /// ConnectionHistoryItems turns non-null once history has been read and returns to null when
    /// the agent goes away, as the last test shows, so it serves as the connected signal.
    /// </summary>
    private static async Task<LocalHostGate> ConnectedGate()
    {
        var gate = new LocalHostGate(true);
        await Wait.Until(() => gate.MainGate.ConnectionHistoryItems != null);
        return gate;
    }

    /// <summary>
    /// A configuration payload is a single length-prefixed UTF-8 string holding JSON, read with the
    /// server's big-endian reader.
    /// </summary>
    private static JObject Config(byte[] payload)
    {
        using var reader = new BinaryReader(new MemoryStream(payload));
        return JObject.Parse(AgentPipeServer.ReadString(reader));
    }

    [Fact]
    public async Task ConnectionIdComesFromServerInfoOnlyAndTheLastIdFromHistory()
    {
        // Server info carries one dispatcher with id 123456789 and the history one entry with id
        // 555, so each assertion can tell which source a value came from.
        using var agent = new AgentPipeServer("{\"DispatcherInfos\":[{\"ConnectionId\":123456789}]}", "[{\"id\":555}]");
        var gate = await ConnectedGate();
        var service = new LocalHostConnectionService(new LocalHostService(), gate);

        Assert.Equal(123456789u, await service.GetConnectionId(5000));
        Assert.Equal(555u, service.GetLastHistoryConnectionId());
        Assert.NotNull(gate.MainGate.GetServerConfig());

        var changes = new List<ServerInfo>();
        gate.MainGate.ServerInfoChanged += changes.Add;
        // Changing the server's answer makes the gate raise ServerInfoChanged; with no dispatcher
        // infos the connection id falls back to 0, while the history id stays 555.
        agent.ServerInfo = "{\"DispatcherInfos\":[]}";
        await Wait.Until(() => changes.Count > 0);
        Assert.Empty(changes[0].DispatcherInfos);
        Assert.Equal(0u, await service.GetConnectionId());
        Assert.Equal(555u, service.GetLastHistoryConnectionId());
    }

    [Fact]
    public async Task RunConnectionReusesTheLastId()
    {
        // Of the two history entries, the expected id 987654321 is the first one.
        using var agent = new AgentPipeServer(history: "[{\"id\":987654321},{\"id\":1}]");
        var gate = await ConnectedGate();
        var service = new LocalHostConnectionService(new LocalHostService(), gate);
        var request = new RunLocalHostConnectionRequest(true, new Dispatcher("localhost:8442")) { License = "{}L" };

        Assert.Equal(string.Empty, await service.RunConnectionAsync(request));
        var (id, payload) = agent.CommandsSoFar().Single(c => c.Id == 9);
        using (var reader = new BinaryReader(new MemoryStream(payload)))
        {
            Assert.Equal("wss://localhost:8442/", AgentPipeServer.ReadString(reader));
            Assert.Equal("{}L", AgentPipeServer.ReadString(reader));
            Assert.Equal("", AgentPipeServer.ReadString(reader));
            Assert.Equal(987654321u, AgentPipeServer.ReadUInt32(reader.ReadBytes(4)));
        }
    }

    /// <summary>
    /// A password of up to 8 characters would go through VNCPassword.Encode1, whose key in this
    /// repository is all zeros, which .NET refuses as a weak DES key; see the README.
    /// </summary>
    [Fact]
    public async Task LongPasswordsAreSentAsSrpConfigAndEmptyOnesClearIt()
    {
        using var agent = new AgentPipeServer();
        var configurator = new LocalHostConfigurator((await ConnectedGate()).MainGate);

        // Setting a long password and then an empty one must produce exactly two configuration
        // commands.
        configurator.SetPrimaryPassword("a much longer secret");
        configurator.SetPrimaryPassword("");

        var sent = agent.CommandsSoFar().Where(c => c.Id == 16).Select(c => Config(c.Payload)).ToList();
        Assert.Equal(2, sent.Count);
        Assert.True((bool)sent[0]["UseLongPassword"]);
        Assert.True((bool)sent[0]["UseVncAuthentication"]);
        // The password field has the form "torteza:hex", and the hex part decodes to 16 bytes.
        var verifier = ((string)sent[0]["Password"]).Split(':');
        Assert.Equal("torteza", verifier[0]);
        Assert.Equal(16, VNCPassword.ReadHex(verifier[1], 100).Length);
        Assert.Equal("", (string)sent[1]["Password"]);
        Assert.False((bool)sent[1]["UseVncAuthentication"]);
    }

    [Fact]
    public async Task EnableAccessConfiguresTheAgentConnectsAndFollowsItsPipe()
    {
        using var agent = new AgentPipeServer(history: "[{\"id\":42}]");
        var configRepository = new SingleEntryRepository<AppConfig>();
        var host = new LocalHost(configRepository, new LogLevelProvider(configRepository));
        await Wait.Until(() => host.ConnectionHistoryItems != null);
        var steps = new List<string>();

        // Each stage is reported through the steps callback, ending with "Access enabled".
        var result = await Access.Enable(true, new Dispatcher("localhost:8442"), "{}L", "a long password", false, true,
            host, steps.Add, CancellationToken.None);

        Assert.Null(result.Error);
        Assert.Equal(new[] { "Starting the local host...", "Connecting to the local host...",
            "Configuring the local host...", "Connecting to the commutator...", "Access enabled" }, steps);
        var commands = agent.CommandsSoFar();
        // Four configuration commands precede the connect: the first sets LogLevel 2, the third
        // disables QueryLocalUser, and the fourth sets the RtcConfig URL without the trailing
        // slash that command 9 carries.
        Assert.Equal(new uint[] { 16, 16, 16, 16, 9 }, commands.Select(c => c.Id));
        Assert.Equal(2, (int)Config(commands[0].Payload)["LogLevel"]);
        Assert.False((bool)Config(commands[2].Payload)["QueryLocalUser"]);
        Assert.Equal("wss://localhost:8442", (string)Config(commands[3].Payload)["RtcConfig"]["Url"]);

        var store = new MemoryLicenseStore();
        // This view model shares the host, so AccessEnabled reflects the live pipe, and GrantId
        // stays null until server info lists a dispatcher.
        var connection = new ConnectionViewModel(null, new LicenseService(new DatabaseLicenseStore(
            new SingleEntryRepository<LicenseString>()), store, store, new TrialStore(Path.Combine(Folder, "trial.dat"))),
            configRepository, host, new PasswordEncryptor(), null, new RecordingRegionManager());
        Assert.True(connection.AccessEnabled);
        Assert.Null(connection.GrantId);

        // The refusal applies to message 9, so Enable returns the agent's text as Error. With no
        // password and the last flag false, only two configuration commands precede the 9.
        agent.Refusal = "no licence";
        result = await Access.Enable(true, new Dispatcher("localhost:8442"), "{}L", null, false, false,
            host, _ => { }, CancellationToken.None);
        Assert.Equal("no licence", result.Error);
        Assert.Equal(new uint[] { 16, 16, 9 }, agent.CommandsSoFar().Skip(5).Select(c => c.Id));

        (agent.RefusedMessage, agent.Refusal) = (16, "bad config");
        // Now message 16 is refused, so configuration fails and its text becomes the error.
        result = await Access.Enable(true, new Dispatcher("localhost:8442"), "{}L", null, false, false,
            host, _ => { }, CancellationToken.None);
        Assert.Equal("bad config", result.Error);

        // Connection id 123456789 shows up as GrantId "123-456-789", grouped in threes.
        agent.ServerInfo = "{\"DispatcherInfos\":[{\"ConnectionId\":123456789}]}";
        await Wait.Until(() => connection.GrantId == "123-456-789");
        // Disposing the server closes the pipe; the view model then clears AccessEnabled and
        // GrantId, and the host drops its history.
        agent.Dispose();
        await Wait.Until(() => !connection.AccessEnabled);
        Assert.Null(connection.GrantId);
        Assert.Null(host.ConnectionHistoryItems);
    }
}
