// Stand-in for Prism's NavigationParameters (Prism is not served here): only what Torteza calls.
using System.Collections;
using Prism.Common;

namespace Prism.Regions;

/// <summary>
/// Ordered key/value pairs passed with a navigation request. Keys compare ordinally; a repeated
/// key is kept, and reads find its first value.
/// </summary>
public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
{
    private readonly List<KeyValuePair<string, object>> _entries = new();

    public int Count => _entries.Count;

    /// <summary>
    /// The first value under the key, or null when the key is absent.
    /// </summary>
    public object this[string key] => ParameterValues.Find(_entries, key, out var value) ? value : null;

    public void Add(string key, object value)
    {
        _entries.Add(new KeyValuePair<string, object>(key, value));
    }

    public bool ContainsKey(string key) => ParameterValues.Find(_entries, key, out _);

    public T GetValue<T>(string key) => ParameterValues.GetValue<T>(_entries, key);

    public bool TryGetValue<T>(string key, out T value) => ParameterValues.TryGetValue(_entries, key, out value);

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
