namespace Torteza.Converters;

public static class Converters
{
    /// <summary>
    /// Groups digits in threes from the right: "123456789" becomes "123-456-789", "1234" becomes
    /// "1-234".
    /// </summary>
    public static string ToHyphenString(string value)
    {
        if (string.IsNullOrEmpty(value)) return value;
        var first = value.Length % 3 == 0 ? 3 : value.Length % 3;
        var groups = new List<string> { value[..first] };
        for (var i = first; i < value.Length; i += 3)
            groups.Add(value.Substring(i, 3));
        return string.Join("-", groups);
    }
}

public static class StringExtensions
{
    /// <summary>
    /// An ID may be typed with hyphens or spaces between its groups; null means not a number.
    /// </summary>
    public static uint? ToUint(this string value)
    {
        var digits = value?.Replace("-", "").Replace(" ", "");
        return uint.TryParse(digits, out var result) ? result : null;
    }

    public static string Hyphenate(this string value) => Converters.ToHyphenString(value);
}
