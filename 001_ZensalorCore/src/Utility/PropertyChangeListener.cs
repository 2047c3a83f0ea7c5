/*
 * Listens to one object's PropertyChanged and, through child listeners, to the objects reachable
 * from its properties, raising every change with a dotted path from this object. The watched
 * properties are the public instance properties, narrowed to those carrying the attribute type
 * when one is given; events for any other name are ignored. A property whose declared type
 * implements INotifyPropertyChanged gets a child listener, which is rebuilt whenever that property
 * reports a change so it follows the new value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Zensalor.Core.Utility;

/// <summary>
/// Responsible for listening to the change events for a given INotifyPropertyChanged object.
/// In contrast to the NotifyPropertyChanged object, this class also listens to for changes to descendant
/// properties as well. For this reason the change event provides a chain of property names to
/// where the change actually occured.
/// </summary>
public class PropertyChangeListener : ChangeListener
{
    protected static readonly Type _inotifyType = typeof(INotifyPropertyChanged);

    public PropertyChangeListener(INotifyPropertyChanged instance, Type attributeType = null)
    {
        _instance = instance ?? throw new ArgumentNullException(nameof(instance));
        _instanceType = _instance.GetType();
        _attributeType = attributeType;
        _listeners = new Dictionary<string, ChangeListener>();
        Subscribe();
    }

    /// <summary>
    /// The prefix is applied when an event is raised, so setting it after the chained constructor
    /// has subscribed still affects every event.
    /// </summary>
    public PropertyChangeListener(INotifyPropertyChanged instance, string propertyName, Type attributeType = null)
        : this(instance, attributeType)
    {
        _propertyName = propertyName;
    }

    private readonly INotifyPropertyChanged _instance;
    private readonly Type _attributeType;
    private readonly Type _instanceType;
    /// <summary>
    /// Holds one entry per child-capable property; the value is null while the property holds null
    /// or an object implementing neither interface.
    /// </summary>
    private readonly Dictionary<string, ChangeListener> _listeners;
    private string[] _monitoredProperties;

    public INotifyPropertyChanged Instance => _instance;

    public override int GetSubCount()
    {
        // Null entries for unset child properties count as zero.
        return _subCount + _listeners.Values.Select(a => a?.GetSubCount() ?? 0).Sum();
    }

    private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The child has already added its own property name, so only this listener's prefix is
        // added: a child named Address raising City arrives as Address.City and leaves as
        // Person.Address.City when this listener is named Person.
        RaisePropertyChanged(e.PropertyName);
    }

    private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A null or empty name is not in the list, so such an event is ignored.
        if (!_monitoredProperties.Contains(e.PropertyName)) return;
        // The child listener is rebuilt before raising so the new value is already watched; names
        // without a child entry are left alone.
        ResetChildListener(e.PropertyName);
        RaisePropertyChanged(e.PropertyName);
    }

    protected override void RaisePropertyChanged(string propertyName)
    {
        base.RaisePropertyChanged($"{_propertyName}{(_propertyName != null ? "." : null)}{propertyName}");
    }

    private void Subscribe()
    {
        _instance.PropertyChanged += Instance_PropertyChanged;
        _subCount++;
        IEnumerable<PropertyInfo> properties = _instanceType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

        if (_attributeType != null)
        {
            // IsDefined is called with inherit set to false.
            properties = properties.Where(prop => prop.IsDefined(_attributeType, false));
        }

        _monitoredProperties = properties.Select(prop => prop.Name).ToArray();

        // Chosen by declared type, so a property typed as object never gets a child listener, even
        // if its value raises events.
        var childProperties = properties.Where(prop => _inotifyType.IsAssignableFrom(prop.PropertyType));
        foreach (var childProperty in childProperties)
        {
            // The null placeholder is what lets ResetChildListener act, because it skips names
            // that have no entry.
            _listeners.Add(childProperty.Name, null);
            ResetChildListener(childProperty.Name);
        }
    }

    protected override void Unsubscribe()
    {
        _instance.PropertyChanged -= Instance_PropertyChanged;
        _subCount--;

        var keys = _listeners.Keys;
        foreach (var key in keys)
        {
            if (_listeners[key] != null)
            {
                _listeners[key].Dispose();
            }
        }
        _listeners.Clear();
    }

    /// <summary>
    /// Disposes the old child, reads the current value by reflection and attaches a new listener. A
    /// value that is both a collection and INotifyPropertyChanged is treated as a collection.
    /// </summary>
    private void ResetChildListener(string propertyName)
    {
        if (_listeners.ContainsKey(propertyName))
        {
            if (_listeners[propertyName] != null)
            {
                _listeners[propertyName].PropertyChanged -= Child_PropertyChanged;
                _listeners[propertyName].Dispose();
                _listeners[propertyName] = null;
            }

            var propInfo = _instanceType.GetProperty(propertyName);

            if (propInfo == null)
            {
                throw new InvalidOperationException(
                    string.Format("Was unable to get '{0}' property information from Type '{1}'",
                        propertyName,
                        _instanceType.Name));
            }

            var item = propInfo.GetValue(_instance, null);

            if (item != null)
            {
                if (item is INotifyCollectionChanged)
                {
                    _listeners[propertyName] =
                        new CollectionChangeListener(item as INotifyCollectionChanged, propertyName, _attributeType);
                }
                else if (item is INotifyPropertyChanged)
                {
                    _listeners[propertyName] =
                        new PropertyChangeListener(item as INotifyPropertyChanged, propertyName, _attributeType);
                }

                if (_listeners[propertyName] != null)
                {
                    _listeners[propertyName].PropertyChanged += Child_PropertyChanged;
                }
            }
        }
    }
}
