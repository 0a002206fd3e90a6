namespace Torteza.Persistence;

/// <summary>
/// Store of one entry of its type, read and replaced as a whole.
/// </summary>
public interface ISingleEntryRepository<TEntry>
{
    TEntry GetData();
    void UpdateData(TEntry data);
}
