using Torteza.Data.State;

namespace Torteza.Updates;

public class UpdatesResult
{
    public UpdatesResult(bool hasUpdates, VersionData info)
    {
        HasUpdates = hasUpdates;
        Info = info;
    }

    public bool HasUpdates { get; }

    /// <summary>
    /// The latest version offered; null when it could not be read.
    /// </summary>
    public VersionData Info { get; }
}
