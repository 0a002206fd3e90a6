using System.Reflection;

namespace Torteza.Data.State;

/// <summary>
/// The running program's version, read from its assembly.
/// </summary>
public class VersionsInfoProvider : IVersionsInfoProvider
{
    private readonly VersionsInfo _info = new(
        VersionData.FromVersion(Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0)));

    public VersionsInfo GetVersionsInfo() => _info;
}
