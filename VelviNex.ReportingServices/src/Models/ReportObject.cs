using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelviNex.ReportingServices.Models;

/// <summary>
/// Base of the models that wrap a Reporting Services proxy object and notify their changes.
/// </summary>
/// <typeparam name="T">The type of the wrapped proxy object.</typeparam>
public abstract class ReportObject<T> : INotifyPropertyChanged
    where T : class
{
    protected ReportObject(T item)
    {
        Item = item;
    }

    /// <summary>
    /// Gets the wrapped proxy object, as sent to and read from the server.
    /// </summary>
    public T Item { get; }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<TValue>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
