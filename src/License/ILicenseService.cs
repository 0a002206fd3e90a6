namespace Torteza.License;

public interface ILicenseService
{
    LicenseInfo LicenseInfo { get; }

    event Action<LicenseInfo> LicenseChanged;

    /// <summary>
    /// Stores the entered licence text and returns the message for the user.
    /// </summary>
    string Activate(string licenseText);
}
