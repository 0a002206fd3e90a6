/*
 * Holds the path of the LiteDB file, by default Torteza\store.db under the roaming application
 * data folder, and opens a new shared-mode LiteDatabase on each Get call. Init replaces the path
 * only when given a non-empty name, then creates the folder, so it is meant to run before the
 * first Get.
 */
using System.IO;
using LiteDB;
using NLog;

namespace Torteza.Persistence;

internal static class DbProvider
{
    private const string FileName = "Torteza\\store.db";

    private static readonly string AppDataPath;
    public static string FullFileName;
    
    private static string ConnectionString =>  $@"Filename={FullFileName};Connection=shared";

    static DbProvider()
    {
        AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        FullFileName = Path.Combine(AppDataPath, FileName);
    }

    public static void Init(string fileName)
    {
        if (!string.IsNullOrEmpty(fileName)) FullFileName = fileName;
        CreateDbDir();
    }
    
    public static void CreateDbDir()
    {
        string dbDir = Path.GetDirectoryName(FullFileName);
        if (!Directory.Exists(dbDir))
        {
            Directory.CreateDirectory(dbDir);
        }
    }
    
    public static LiteDatabase Get()
    {
        return new LiteDatabase(ConnectionString);
    }   
}
