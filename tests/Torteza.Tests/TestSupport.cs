using System.IO;
using System.IO.Pipes;
using System.Text;
using Prism.Regions;
using Torteza.License;
using Torteza.Persistence;

namespace Torteza.Tests;

/// <summary>
/// The app keeps one database path for the process, so every test that stores data runs in this
/// collection, one at a time, on a fresh database file.
/// </summary>
[CollectionDefinition("Database")]
public class DatabaseCollection
{
}

public abstract class DatabaseTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "torteza-tests-" + Guid.NewGuid().ToString("N"));

    protected DatabaseTest()
    {
        DbProvider.Init(Path.Combine(Folder, "store.db"));
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }
}

/// <summary>
/// Records the navigation requests the app makes.
/// </summary>
public class RecordingRegionManager : IRegionManager
{
    public List<(string Region, string Target, NavigationParameters Parameters)> Requests { get; } = new();

    public IRegionCollection Regions => null;

    public void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters) =>
        Requests.Add((regionName, source.OriginalString, navigationParameters));
}

/// <summary>
/// Licence text kept in memory where the app would use the registry or a file.
/// </summary>
public class MemoryLicenseStore : IRegistryLicenseStore, IFileLicenseStore
{
    public string Data { get; private set; }
    public void StoreLicenseData(string data) => Data = data;
    public string GetLicenseData() => Data;
    public bool IsDataExist() => Data != null;
}

/// <summary>
/// Plays the agent's side of the service control pipe: big-endian message id and payload length,
/// then the payload; each answer is a reply code (0 ok, 1 error with its text) and, for the three
/// queries, a length-prefixed UTF-8 JSON string.
/// </summary>
public sealed class AgentPipeServer : IDisposable
{
    private readonly CancellationTokenSource _stop = new();

    public AgentPipeServer(string serverInfo = "{}", string history = "[]", string config = "{}")
    {
        ServerInfo = serverInfo;
        History = history;
        Config = config;
        Task.Run(AcceptAsync);
    }

    public string ServerInfo { get; set; }
    public string History { get; set; }
    public string Config { get; set; }

    /// <summary>
    /// When set, RefusedMessage (9, make dispatcher connection, unless changed) is refused with
    /// this text.
    /// </summary>
    public string Refusal { get; set; }

    public uint RefusedMessage { get; set; } = 9;

    public List<(uint Id, byte[] Payload)> Commands { get; } = new();

    public void Dispose() => _stop.Cancel();

    private async Task AcceptAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            var pipe = new NamedPipeServerStream("torteza_Service_Control", PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances);
            try
            {
                await pipe.WaitForConnectionAsync(_stop.Token);
            }
            catch (OperationCanceledException)
            {
                pipe.Dispose();
                return;
            }

            _ = Task.Run(() => Serve(pipe));
        }
    }

    private async Task Serve(NamedPipeServerStream pipe)
    {
        using var _ = pipe;
        using var stopping = _stop.Token.Register(pipe.Dispose);
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var id = await ReadUInt32(pipe);
                var payload = new byte[await ReadUInt32(pipe)];
                await pipe.ReadExactlyAsync(payload);

                var reply = new MemoryStream();
                var answer = id switch { 17 => ServerInfo, 25 => History, 18 => Config, _ => null };
                if (id == RefusedMessage && Refusal != null)
                {
                    WriteUInt32(reply, 1);
                    WriteString(reply, Refusal);
                }
                else
                {
                    WriteUInt32(reply, 0);
                    if (answer != null) WriteString(reply, answer);
                }

                if (answer == null)
                    lock (Commands) Commands.Add((id, payload));
                await pipe.WriteAsync(reply.ToArray());
                await pipe.FlushAsync();
            }
        }
        catch (Exception)
        {
            // The client went away or the server is stopping.
        }
    }

    public List<(uint Id, byte[] Payload)> CommandsSoFar()
    {
        lock (Commands) return Commands.ToList();
    }

    public static string ReadString(BinaryReader reader)
    {
        var length = (int)ReadUInt32(reader.ReadBytes(4));
        return Encoding.UTF8.GetString(reader.ReadBytes(length));
    }

    public static uint ReadUInt32(byte[] bigEndian) => (uint)(bigEndian[0] << 24 | bigEndian[1] << 16 | bigEndian[2] << 8 | bigEndian[3]);

    private static async Task<uint> ReadUInt32(Stream stream)
    {
        var bytes = new byte[4];
        await stream.ReadExactlyAsync(bytes);
        return ReadUInt32(bytes);
    }

    private static void WriteUInt32(Stream stream, uint value) =>
        stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });

    private static void WriteString(Stream stream, string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        WriteUInt32(stream, (uint)bytes.Length);
        stream.Write(bytes);
    }
}

public static class Wait
{
    public static async Task Until(Func<bool> condition, int timeoutMs = 15000)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            if (waited >= timeoutMs) throw new TimeoutException("The condition was not met in time");
            await Task.Delay(50);
        }
    }
}
