// Stand-in for Prism's RegionManagerExtensions (Prism is not served here): only what Torteza calls.
namespace Prism.Regions;

/// <summary>
/// Shorthands that forward to IRegionManager.RequestNavigate; a string source becomes a relative
/// or absolute Uri, and missing parameters become an empty set.
/// </summary>
public static class RegionManagerExtensions
{
    public static void RequestNavigate(this IRegionManager regionManager, string regionName, string source)
    {
        regionManager.RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), new NavigationParameters());
    }

    public static void RequestNavigate(
        this IRegionManager regionManager, string regionName, string source, NavigationParameters navigationParameters)
    {
        regionManager.RequestNavigate(
            regionName,
            new Uri(source, UriKind.RelativeOrAbsolute),
            navigationParameters ?? new NavigationParameters());
    }
}
