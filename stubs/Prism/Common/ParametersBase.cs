// Stand-in for Prism's ParametersBase (Prism is not served here): only what Torteza calls.
using System.Collections;

namespace Prism.Common;

/// <summary>
/// Ordered key/value pairs shared by NavigationParameters and DialogParameters; reads find the
/// first value under the key that is a T.
/// </summary>
public class ParametersBase : IEnumerable<KeyValuePair<string, object>>
{
    private readonly List<KeyValuePair<string, object>> _entries = new();

    public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

    public T GetValue<T>(string key) => TryGetValue<T>(key, out var value) ? value : default;

    public bool TryGetValue<T>(string key, out T value)
    {
        foreach (var entry in _entries)
        {
            if (entry.Key == key && entry.Value is T typed)
            {
                value = typed;
                return true;
            }
        }

        value = default;
        return false;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
