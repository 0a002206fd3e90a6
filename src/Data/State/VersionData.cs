namespace Torteza.Data.State;

/// <summary>
/// A program version as text and as one number that orders versions: each of major, minor, build
/// and revision takes 16 bits, so 1.2.3.4 is 0x0001_0002_0003_0004.
/// </summary>
public class VersionData
{
    public string Version { get; set; }
    public string VersionCompact { get; set; }
    public long VersionNumber { get; set; }

    public static VersionData FromVersion(System.Version version)
    {
        // A version written with fewer parts, such as "2.1", counts the missing ones as 0.
        var full = new System.Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        return new VersionData
        {
            Version = full.ToString(),
            VersionCompact = full.ToString(3),
            VersionNumber = (long)(full.Major & 0xFFFF) << 48 | (long)(full.Minor & 0xFFFF) << 32
                | (long)(full.Build & 0xFFFF) << 16 | (long)(full.Revision & 0xFFFF)
        };
    }
}
