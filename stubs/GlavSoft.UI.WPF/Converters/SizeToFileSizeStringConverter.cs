// Stand-in for the vendor's WPF UI kit (not available): turns a byte count into text such as "1.5 KB".
using System.Globalization;

namespace GlavSoft.UI.WPF.Converters;

public class SizeToFileSizeStringConverter
{
    private static readonly string[] Units = { "KB", "MB", "GB" };

    /// <summary>
    /// A byte count (ulong) as "512 B", "1.5 KB", "3.2 MB" or "1.1 GB"; anything else gives null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not ulong bytes) return null;
        culture ??= CultureInfo.CurrentCulture;
        if (bytes < 1024) return bytes.ToString(culture) + " B";

        var size = bytes / 1024.0;
        var unit = 0;
        while (Math.Round(size, 1) >= 1024 && unit < Units.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        return size.ToString("0.0", culture) + " " + Units[unit];
    }
}
