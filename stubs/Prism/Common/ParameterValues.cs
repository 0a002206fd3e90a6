// Stand-in for Prism's parameter lookups (Prism is not served here): only what Torteza calls.
using System.Globalization;

namespace Prism.Common;

/// <summary>
/// Lookups shared by NavigationParameters and DialogParameters.
/// </summary>
internal static class ParameterValues
{
    public static bool Find(List<KeyValuePair<string, object>> entries, string key, out object value)
    {
        foreach (var entry in entries)
        {
            if (string.Equals(entry.Key, key, StringComparison.Ordinal))
            {
                value = entry.Value;
                return true;
            }
        }

        value = null;
        return false;
    }

    /// <summary>
    /// default(T) when the key is absent or its value is null; otherwise the value as T, converted
    /// if needed (InvalidCastException or FormatException when it cannot be).
    /// </summary>
    public static T GetValue<T>(List<KeyValuePair<string, object>> entries, string key)
    {
        return Find(entries, key, out var value) ? ConvertTo<T>(value) : default;
    }

    /// <summary>
    /// False when the key is absent or its value cannot be turned into T.
    /// </summary>
    public static bool TryGetValue<T>(List<KeyValuePair<string, object>> entries, string key, out T value)
    {
        value = default;
        if (!Find(entries, key, out var raw))
        {
            return false;
        }

        if (raw == null)
        {
            return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
        }

        try
        {
            value = ConvertTo<T>(raw);
            return true;
        }
        catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            return false;
        }
    }

    private static T ConvertTo<T>(object value)
    {
        if (value == null)
        {
            return default;
        }

        if (value is T typed)
        {
            return typed;
        }

        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (target.IsEnum)
        {
            return value is string text
                ? (T)Enum.Parse(target, text)
                : (T)Enum.ToObject(target, value);
        }

        return (T)System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }
}
