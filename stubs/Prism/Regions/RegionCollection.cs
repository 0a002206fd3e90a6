// Stand-in for Prism's RegionCollection (Prism is not served here): only what Torteza calls.
namespace Prism.Regions;

/// <summary>
/// Regions by name. A region added under a name already present replaces the old one.
/// </summary>
internal sealed class RegionCollection : IRegionCollection
{
    private readonly Dictionary<string, IRegion> _regions = new(StringComparer.Ordinal);

    public IRegion this[string regionName] =>
        _regions.TryGetValue(regionName, out var region)
            ? region
            : throw new KeyNotFoundException($"No region named '{regionName}'.");

    public bool ContainsRegionWithName(string regionName) => _regions.ContainsKey(regionName);

    public void Add(IRegion region)
    {
        _regions[region.Name] = region;
    }
}
