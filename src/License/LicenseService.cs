using NLog;
using Torteza.Persistence;

namespace Torteza.License;

/// <summary>
/// Reads the licence text from its stores and keeps the trial state. This build holds no key to
/// verify a licence, so an entered licence is stored and shown but the program stays in trial.
/// </summary>
public class LicenseService : ILicenseService
{
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(LicenseService));
    private const int TrialDays = 30;

    private readonly IDatabaseLicenseStore _databaseStore;
    private readonly IRegistryLicenseStore _registryStore;
    private readonly IFileLicenseStore _fileStore;
    private readonly BlacklistData _blacklist = new();
    private readonly DateTime _trialPeriodEnd;

    public LicenseService(IDatabaseLicenseStore databaseStore, IRegistryLicenseStore registryStore,
        IFileLicenseStore fileStore, TrialStore trialStore)
    {
        _databaseStore = databaseStore;
        _registryStore = registryStore;
        _fileStore = fileStore;
        _trialPeriodEnd = trialStore.FirstStart.Date.AddDays(TrialDays);
        LicenseInfo = new LicenseInfo(false, _trialPeriodEnd, LicenseData.Parse(ReadLicenseData()));
    }

    public LicenseInfo LicenseInfo { get; private set; }

    public event Action<LicenseInfo> LicenseChanged;

    public string Activate(string licenseText)
    {
        var data = LicenseData.Parse(licenseText);
        if (data == null) return "The license text is not valid.";

        foreach (var store in Stores())
        {
            try
            {
                store.StoreLicenseData(licenseText);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Can't store license data in {store.GetType().Name}");
            }
        }

        LicenseInfo = new LicenseInfo(false, _trialPeriodEnd, data);
        LicenseChanged?.Invoke(LicenseInfo);
        Logger.Info($"License entered: {LicenseLogFormatter.JsonPart(licenseText)}");

        return _blacklist.IsValidId(data.StationId)
            ? "The license is stored, but this version cannot verify it. The program stays in trial mode."
            : "The license of this station has been revoked.";
    }

    /// <summary>
    /// The database first; the registry only where the platform has one.
    /// </summary>
    private IEnumerable<ILicenseStore> Stores()
    {
        yield return _databaseStore;
        if (OperatingSystem.IsWindows()) yield return _registryStore;
        yield return _fileStore;
    }

    private string ReadLicenseData()
    {
        foreach (var store in Stores())
        {
            try
            {
                if (store.IsDataExist()) return store.GetLicenseData();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Can't read license data from {store.GetType().Name}");
            }
        }

        return null;
    }
}
