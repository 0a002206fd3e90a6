// Stand-in for Prism's region interfaces (Prism is not served here): only what Torteza calls.
namespace Prism.Regions;

public interface IRegionManager
{
    IRegionCollection Regions { get; }

    void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters);
}

public interface IRegionCollection
{
    /// <summary>
    /// Throws KeyNotFoundException for an unknown name.
    /// </summary>
    IRegion this[string regionName] { get; }
}

public interface IRegion
{
    string Name { get; }

    IEnumerable<object> Views { get; }

    IEnumerable<object> ActiveViews { get; }

    IRegionManager RegionManager { get; }

    void Add(object view);

    void Remove(object view);

    void Activate(object view);
}
