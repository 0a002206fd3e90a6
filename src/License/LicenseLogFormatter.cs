namespace Torteza.License;

public static class LicenseLogFormatter
{
    /// <summary>
    /// The text from the first "{" to the last "}", so a log shows what the licence says without
    /// its signature; empty when there is none.
    /// </summary>
    public static string JsonPart(string license)
    {
        var start = license?.IndexOf('{') ?? -1;
        var end = license?.LastIndexOf('}') ?? -1;
        return start >= 0 && end > start ? license.Substring(start, end - start + 1) : string.Empty;
    }
}
