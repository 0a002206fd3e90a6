// Stand-in for Prism's DialogParameters (Prism is not served here): only what Torteza calls.
using System.Collections;
using Prism.Common;

namespace Prism.Services.Dialogs;

public interface IDialogParameters
{
    void Add(string key, object value);

    bool ContainsKey(string key);

    T GetValue<T>(string key);

    bool TryGetValue<T>(string key, out T value);
}

/// <summary>
/// Ordered key/value pairs passed to a dialog. Keys compare ordinally; a repeated key is kept,
/// and reads find its first value.
/// </summary>
public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
{
    private readonly List<KeyValuePair<string, object>> _entries = new();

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
