/*
 * Keeps the license text as the single LicenseString entry of an injected repository. Storing
 * replaces that entry, and IsDataExist counts null, empty or whitespace-only text as absent.
 */
using LiteDB;
using NLog;
using Torteza.License;

namespace Torteza.Persistence;

internal class DatabaseLicenseStore : IDatabaseLicenseStore
{
    private readonly ISingleEntryRepository<LicenseString> _repo;
    
    public DatabaseLicenseStore(ISingleEntryRepository<LicenseString> repo)
    {
        _repo = repo;
    }
    
    public void StoreLicenseData(string licenseInfo)
    {
        _repo.UpdateData(new LicenseString(licenseInfo));
    }

    public string GetLicenseData()
    {
        return _repo.GetData().License;
    }

    public bool IsDataExist()
    {
        return !string.IsNullOrWhiteSpace(_repo.GetData().License);
    }
}

internal class LicenseString
{
    /// <summary>
    /// The parameterless constructor meets the new() constraint of SingleEntryRepository.
    /// </summary>
    public LicenseString() {}

    public LicenseString(string license)
    {
        License = license;
    }
    
    public string License { get; init; }
}
