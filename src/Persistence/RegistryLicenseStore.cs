/*
 * Keeps the license text in the string value info under a per-user registry key. Reading yields
 * null when the key or the value is missing. The cast throws if the value is stored as a
 * non-string type.
 */
using Microsoft.Win32;
using NLog.LayoutRenderers;
using Torteza.License;

namespace Torteza.Persistence;

class RegistryLicenseStore : IRegistryLicenseStore
{
    private const string TortezaSection = @"Software\GlavSoft LLC.\Torteza";
    private const string InfoValueName = "info";

    public string GetLicenseData()
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TortezaSection))
        {
            return (string)key?.GetValue(InfoValueName);
        }
    }

    public void StoreLicenseData(string data)
    {
        using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(TortezaSection, true))
        {
            // An existing value is deleted and then rewritten. When the key is missing, or exists
            // without the value, CreateSubKey opens or creates the key and the value is set there.
            if (rKey?.GetValue(InfoValueName) is not null)
            {
                rKey.DeleteValue(InfoValueName);
                rKey.SetValue(InfoValueName, data);
            }
            else
            {
                using(RegistryKey cKey = Registry.CurrentUser.CreateSubKey(TortezaSection, true))
                {
                    cKey.SetValue(InfoValueName, data);
                }
            }
        }
    }

    public bool IsDataExist()
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TortezaSection))
        {
            return key?.GetValue(InfoValueName) is not null;
        }
    }
}
