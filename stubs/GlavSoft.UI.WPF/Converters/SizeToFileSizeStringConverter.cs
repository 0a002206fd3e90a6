// Stand-in for the vendor's WPF UI kit (not available): turns a byte count into text such as "1.5 KB".
using System.Globalization;

namespace GlavSoft.UI.WPF.Converters;

public class SizeToFileSizeStringConverter
{
    private static readonly string[] Units = { "KB", "MB", "GB", "TB", "PB", "EB" };

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        double bytes;
        switch (value)
        {
            case ulong u: bytes = u; break;
            case long l: bytes = l; break;
            case uint ui: bytes = ui; break;
            case int i: bytes = i; break;
            case double d: bytes = d; break;
            default: return null;
        }

        culture ??= CultureInfo.CurrentCulture;
        if (Math.Abs(bytes) < 1024)
        {
            return Math.Round(bytes).ToString("0", culture) + " B";
        }

        var size = bytes / 1024;
        var unit = 0;
        while (Math.Abs(Math.Round(size, 1)) >= 1024 && unit < Units.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        return size.ToString("0.0", culture) + " " + Units[unit];
    }
}
