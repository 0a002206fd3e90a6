using System.Globalization;
using System.IO;

namespace Torteza.Persistence;

/// <summary>
/// Keeps the date of the first start in a file beside the licence file, outside the database, so
/// that neither a settings reset nor another database path starts the trial again.
/// </summary>
public class TrialStore
{
    private static readonly string DefaultPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Torteza", "trial.dat");

    private readonly string _path;

    public TrialStore() : this(DefaultPath)
    {
    }

    internal TrialStore(string path)
    {
        _path = path;
    }

    /// <summary>
    /// The first read of a missing or unreadable file records now as the first start.
    /// </summary>
    public DateTime FirstStart
    {
        get
        {
            if (File.Exists(_path) &&
                DateTime.TryParse(File.ReadAllText(_path), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var firstStart))
                return firstStart;

            firstStart = DateTime.Now;
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, firstStart.ToString("o", CultureInfo.InvariantCulture));
            return firstStart;
        }
    }
}
