using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NLog;
using Torteza.Data.State;
using Torteza.Properties;

namespace Torteza.Updates;

/// <summary>
/// Reads the latest version from the update information address, JSON such as
/// {"Version": "1.4.0"}, and compares it with the running version.
/// </summary>
public class UpdatesProvider : IUpdatesProvider
{
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(UpdatesProvider));
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(10) };

    private readonly IVersionsInfoProvider _versionsProvider;
    private readonly string _address;

    public UpdatesProvider(IVersionsInfoProvider versionsProvider) : this(versionsProvider, Resources.UpdatesInfoUrl)
    {
    }

    internal UpdatesProvider(IVersionsInfoProvider versionsProvider, string address)
    {
        _versionsProvider = versionsProvider;
        _address = address;
    }

    /// <summary>
    /// An address that cannot be read, or an answer without a version, means no update.
    /// </summary>
    public async Task<UpdatesResult> GetUpdatesInfo(bool forced)
    {
        try
        {
            var json = await Client.GetStringAsync(_address).ConfigureAwait(false);
            var latest = VersionData.FromVersion(Version.Parse((string)JObject.Parse(json)["Version"]));
            var current = _versionsProvider.GetVersionsInfo().Current;
            return new UpdatesResult(latest.VersionNumber > current.VersionNumber, latest);
        }
        catch (Exception ex)
        {
            Logger.Info($"Updates check failed (forced: {forced}): {ex.Message}");
            return new UpdatesResult(false, null);
        }
    }
}
