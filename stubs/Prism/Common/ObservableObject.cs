// Stand-in for Prism's ObservableObject (Prism is not served here): only what Torteza calls.
using System.ComponentModel;

namespace Prism.Common;

/// <summary>
/// Holds a value and raises PropertyChanged for Value whenever it is set.
/// </summary>
public class ObservableObject<T> : INotifyPropertyChanged
{
    private T _value;

    public event PropertyChangedEventHandler PropertyChanged;

    public T Value
    {
        get => _value;
        set
        {
            _value = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
}
