namespace Torteza.License;

/// <summary>
/// A place that keeps the licence text: the database, the registry or a file.
/// </summary>
public interface ILicenseStore
{
    void StoreLicenseData(string data);
    string GetLicenseData();
    bool IsDataExist();
}

public interface IDatabaseLicenseStore : ILicenseStore
{
}

public interface IRegistryLicenseStore : ILicenseStore
{
}

public interface IFileLicenseStore : ILicenseStore
{
}
