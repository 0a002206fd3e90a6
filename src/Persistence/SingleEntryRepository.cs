/*
 * Keeps one TEntry document in LiteDB under Id 1 and caches it after the first read or write.
 * GetData returns the cache if it is set. Otherwise it reads the first stored document, and when
 * none is found or the read throws, it stores a new TEntry. ResetCache makes the next GetData read
 * from the database again.
 */
using LiteDB;

namespace Torteza.Persistence;

public class SingleEntryRepository<TEntry> : ISingleEntryRepository<TEntry> where TEntry:class, new()
{
    protected const int OnlyId = 1;
    
    protected TEntry CachedData;
    
    public virtual TEntry GetData()
    {
        if (CachedData != null) return CachedData;
        
        using var db = DbProvider.Get();
        var col = db.GetCollection<TEntry>();
        var entry = default(TEntry);
        
        try
        {
            entry = col.FindAll().FirstOrDefault();
        }
        catch(Exception)
        { 
        }
        
        if (entry == null)
        {
            entry = new TEntry();
            UpdateData(entry);
        }

        CachedData = entry;
        return CachedData;
    }

    public virtual void UpdateData(TEntry data)
    {
        using var db = DbProvider.Get();
        var col = db.GetCollection<TEntry>(); 
        col.Upsert(OnlyId, data);
        CachedData = data;
    }

    public void ResetCache()
    {
        CachedData = default;
    }
}
