namespace Torteza.Data.State;

public interface IVersionsInfoProvider
{
    VersionsInfo GetVersionsInfo();
}

public record VersionsInfo(VersionData Current);
