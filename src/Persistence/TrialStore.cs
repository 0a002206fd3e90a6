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
    /// The first read of a missing file records now as the first start. Each read also records now
    /// as the latest time seen. A file that cannot be read, a first start later than now or a clock
    /// set back before the latest time seen gives DateTime.MinValue: a trial that has ended.
    /// </summary>
    public DateTime FirstStart
    {
        get
        {
            var now = DateTimeOffset.Now;
            var firstStart = now;
            if (File.Exists(_path))
            {
                var dates = ReadDates();
                if (dates == null || dates.Any(date => date > now)) return DateTime.MinValue;
                firstStart = dates[0];
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllLines(_path, [firstStart.ToString("o", CultureInfo.InvariantCulture), now.ToString("o", CultureInfo.InvariantCulture)]);
            return firstStart.LocalDateTime;
        }
    }

    /// <summary>
    /// The first start, then the latest time seen (absent from a file written before it was kept),
    /// or null when the file cannot be read.
    /// </summary>
    private DateTimeOffset[] ReadDates()
    {
        try
        {
            var dates = File.ReadAllLines(_path).Select(line => DateTimeOffset.Parse(line, CultureInfo.InvariantCulture)).ToArray();
            return dates.Length > 0 ? dates : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
