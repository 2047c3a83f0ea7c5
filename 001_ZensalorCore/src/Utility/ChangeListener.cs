using System;
using System.ComponentModel;

namespace Zensalor.Core.Utility;

/// <summary>
/// Responsible for listening to change events in a graph of INotifyPropertyChanged objects, including support for object collections.
/// </summary>
public abstract class ChangeListener : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Raised with a dotted path that leads to the property that changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    public abstract int GetSubCount();

    protected string _propertyName;
    /// <summary>
    /// Counts this listener's own event subscriptions; GetSubCount adds the totals of its children.
    /// </summary>
    protected int _subCount;

    /// <summary>
    /// Disposing only detaches event handlers; the watched objects are left as they are.
    /// </summary>
    public void Dispose()
    {
        Unsubscribe();
    }

    protected virtual void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    protected abstract void Unsubscribe();
}
