/*
 * Watches a collection and each of its items that raises PropertyChanged, and forwards all their
 * changes as a single event stream. Each such item gets its own child listener: a nested
 * CollectionChangeListener if the item is itself a collection, otherwise a PropertyChangeListener.
 * Adds, removes and resets of the collection keep that set of children in step. Collection changes
 * are raised under the bare property name and child changes under that name followed by [].
 * _subCount counts this listener's own hooks, one for the collection and one for each child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Zensalor.Core.Utility;

/// <summary>
/// Similar to PropertyChangeListener, but for an item that both implements INotifyCollectionChanged and has properties
/// that implement INotifyPropertyChanged.
/// </summary>
public class CollectionChangeListener : ChangeListener
{
    /// <summary>
    /// Subscribes at once, so children for the items already present exist once construction
    /// returns.
    /// </summary>
    public CollectionChangeListener(INotifyCollectionChanged collection, string propertyName, Type attributeType = null)
    {
        _collection = collection;
        _attributeType = attributeType;
        _propertyName = propertyName;
        Subscribe();
    }

    private readonly INotifyCollectionChanged _collection;
    private readonly Type _attributeType;
    /// <summary>
    /// Keyed by item, so an item listed twice still has a single child listener.
    /// </summary>
    private readonly Dictionary<INotifyPropertyChanged, ChangeListener> _collectionListeners = new();

    public override int GetSubCount()
    {
        // Adds the children's counts recursively: two plain items give an own count of 3, plus 1
        // from each child, 5 in all.
        return _subCount + _collectionListeners.Values.Select(a => a.GetSubCount()).Sum();
    }

    private void Subscribe()
    {
        _collection.CollectionChanged += CollectionChanged;
        _subCount++;
        foreach (var item in (IEnumerable)_collection)
        {
            if (item is INotifyPropertyChanged i)
            {
                ResetChildListener(i);
            }
        }
    }

    private void ResetChildListener(INotifyPropertyChanged item)
    {
        if (item is null)
            throw new ArgumentNullException(nameof(item));

        // Dropping any existing listener first keeps one listener per item and avoids a
        // duplicate-key exception from Add.
        RemoveItem(item);

        ChangeListener itemListener = null;

        if (item is INotifyCollectionChanged)
        {
            itemListener = new CollectionChangeListener(
                item as INotifyCollectionChanged,
                _propertyName,
                _attributeType);
        }
        else
        {
            itemListener = new PropertyChangeListener(item, _attributeType);
        }

        itemListener.PropertyChanged += Listener_PropertyChanged;
        _subCount++;
        _collectionListeners.Add(item, itemListener);
    }

    private void RemoveItem(INotifyPropertyChanged item)
    {
        if (_collectionListeners.ContainsKey(item))
        {
            _collectionListeners[item].PropertyChanged -= Listener_PropertyChanged;
            _collectionListeners[item].Dispose();
            _collectionListeners.Remove(item);
            _subCount--;
        }
    }

    private void ClearCollection()
    {
        // The dictionary is cleared only after the loop, since changing it while enumerating Keys
        // would throw.
        foreach (var item in _collectionListeners.Keys)
        {
            _collectionListeners[item].PropertyChanged -= Listener_PropertyChanged;
            _collectionListeners[item].Dispose();
            _subCount--;
        }
        _collectionListeners.Clear();
    }

    private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Reset gives no OldItems, so every child is dropped and the collection's current items
        // are hooked again.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            ClearCollection();
            foreach (var item in (IEnumerable)_collection)
            {
                if (item is INotifyPropertyChanged i)
                {
                    ResetChildListener(i);
                }
            }
        }
        else
        {
            // Old items are detached before new ones are attached, so an item in both lists, as in
            // Replace or Move, ends up with a fresh listener.
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    if (oldItem is INotifyPropertyChanged i)
                    {
                        RemoveItem(i);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is INotifyPropertyChanged i)
                    {
                        ResetChildListener(i);
                    }
                }
            }
        }

        RaisePropertyChanged(_propertyName);
    }

    private void Listener_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // With property name Items and child name Count this raises Items[].Count; with no
        // property name it raises just Count.
        RaisePropertyChanged($"{_propertyName}{(_propertyName != null ? "[]." : null)}{e.PropertyName}");
    }

    /// <summary>
    /// Afterwards GetSubCount returns zero and neither child nor collection events are forwarded.
    /// </summary>
    protected override void Unsubscribe()
    {
        ClearCollection();
        _collection.CollectionChanged -= CollectionChanged;
        _subCount--;
    }
}
