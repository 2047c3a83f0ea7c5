/*
 * Holds a named, ordered collection of IData items, exposes it read-only through Items, and tracks
 * whether the set or any of its items changed since the last save. Add and Insert give a duplicate
 * item name a numeric suffix, link the item to this set's Id, copy the set's Comment and Tags onto
 * it, and subscribe to its change events when it is mutable. The mutators call SetDirtyFlag, which
 * stamps DateModified only after EnableChangeTracking has been called. UnsavedChangesExist
 * compares DateModified with DateSaved for the set and for each mutable item. FromJson builds the
 * set through the private constructor and then records where it was loaded from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Zensalor.Core;

/// <summary>
/// A collection of data objects.
/// </summary>
public sealed class DataSet : ObservableObject, IDataSet, ITaggable
{
    /// <summary>
    /// The only mutable list of items; Items wraps it, so outside code sees changes but can only
    /// alter the contents through Add, Insert, Remove and Replace.
    /// </summary>
    private readonly ObservableCollection<IData> _items;
    // Underlying private backing fields
    private string _name;
    private string _comment;
    private HashSet<string> _tags;
    private DateTime _dateModified;
    private DateTime _dateSaved;
    /// <summary>
    /// Starts false, so constructors and deserialization can assign properties without stamping
    /// DateModified until EnableChangeTracking is called.
    /// </summary>
    private bool _trackChanges;

    /// <summary>
    /// Create a new dataset given a name
    /// </summary>
    /// <param name="name"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public DataSet(string name) : this()
    {
        // Both null and empty names raise ArgumentNullException.
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        _items = [];
        // Initialize read only version to be used externally.
        Items = new ReadOnlyObservableCollection<IData>(_items);
        FilePath = null;
        FileNames = [];
        Name = name;
        Comment = string.Empty;
        Id = Guid.NewGuid();
        DateCreated = DateTime.Now;
        // DateSaved keeps its default minimum value, so a newly created set reports
        // UnsavedChangesExist as true.
        DateModified = DateCreated;
        Tags = [];
        Log = [];
        MarkerPositions = [];
    }

    /// <summary>
    /// Constructor used during json deserialization.
    /// </summary>
    [JsonConstructor]
    private DataSet()
    {
        // These defaults exist before the serializer assigns values from the file; items are never
        // read from JSON because Items is ignored by the serializer.
        _items = [];
        _name = "dataset";
        _comment = string.Empty;
        _tags = [];
        FileNames = [];
        Log = [];
        MarkerPositions = [];
        Items = new ReadOnlyObservableCollection<IData>(_items);
    }

    /// <summary>
    /// Create a dataset with a given name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static DataSet Create(string name) => new(name);

    /// <summary>
    /// Loads a previously serialized dataset
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static DataSet FromJson(string path)
    {
        using var stream = File.OpenRead(path);
        // A document that deserializes to null raises FileFormatException. FilePath is set
        // afterwards because the serializer ignores it.
        var result = JsonSerializer.Deserialize<DataSet>(stream) ??
                     throw new FileFormatException("Failed to deserialize JSON");
        result.FilePath = path;
        return result;
    }

    /// <summary>
    /// Indicates whether the dataset is virtual. Virtual means that the items in it
    /// are only a snapshot of the actual data in which case you cannot
    /// serialize
    /// </summary>
    [JsonIgnore]
    public bool IsVirtual { get; set; }

    public Guid Id { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateModified
    {
        get => _dateModified;
        set
        {
            // Equal values return early, so no change notifications are raised.
            if (_dateModified == value)
                return;

            _dateModified = value;
            OnPropertyChanged(nameof(DateModified));
            // UnsavedChangesExist is derived from this date, so its listeners must be told too.
            OnPropertyChanged(nameof(UnsavedChangesExist));
        }
    }

    [JsonIgnore]
    public DateTime DateSaved
    {
        get => _dateSaved;
        set
        {
            // Unlike DateModified, there is no equality check, so both notifications fire on every
            // assignment.
            _dateSaved = value;
            OnPropertyChanged(nameof(DateSaved));
            OnPropertyChanged(nameof(UnsavedChangesExist));
        }
    }

    [JsonIgnore]
    public string? FilePath { get; set; }

    public string Name
    {
        get => _name;
        set
        {
            // An unchanged name neither dirties the set nor raises a notification.
            if (value == _name)
                return;

            _name = value;
            SetDirtyFlag();
            OnPropertyChanged(nameof(Name));
        }
    }

    public string Comment
    {
        get => _comment;
        set
        {
            // The comment is pushed to every contained item. The set is dirtied even when the
            // value is unchanged.
            _comment = value;
            foreach (var d in _items)
                d.Comment = Comment;
            SetDirtyFlag();
            OnPropertyChanged(nameof(Comment));
        }
    }

    public HashSet<string> FileNames { get; set; }

    public List<double> MarkerPositions { get; set; }

    public List<string> Log { get; set; }

    [JsonIgnore]
    public ReadOnlyObservableCollection<IData> Items { get; }

    [JsonIgnore]
    public IReadOnlyList<ImageSequence> ImageSequences => GetItems<ImageSequence>();

    [JsonIgnore]
    public IReadOnlyList<Waveform> Waveforms => GetItems<Waveform>();

    /// <summary>
    /// For example, DateSaved 10:00 and DateModified 10:05 gives true. It is also true when any
    /// mutable item was modified after its own DateSaved.
    /// </summary>
    [JsonIgnore]
    public bool UnsavedChangesExist =>
        DateModified > DateSaved ||
        Items.OfType<IMutableData>().Any(d => d.DateModified > d.DateSaved);

    [JsonIgnore]
    public bool IsReadOnly { get; set; }

    public void AddRange(IEnumerable<IData> items)
    {
        ArgumentNullException.ThrowIfNull(items);

        foreach (var i in items)
        {
            ArgumentNullException.ThrowIfNull(i);
            Add(i);
        }
    }

    public void Add(IData item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // The query is lazy, so each Contains call rescans the current items. If "A" and "A (1)"
        // already exist, selector climbs to 2 and the new item is renamed "A (2)".
        var names = Items.Select(i => i.Name);
        if (names.Contains(item.Name))
        {
            int selector = 1;
            while (names.Contains($"{item.Name} ({selector})"))
                selector++;
            item.Name = $"{item.Name} ({selector})";
        }
        // Subscribing lets date changes on the item raise UnsavedChangesExist for the set.
        item.ParentId = Id;
        if (item is IMutableData data)
            data.PropertyChanged += Data_PropertyChanged;
        // Only the bare file name is stored, and the HashSet collapses duplicates.
        if (item.FilePath != null)
            FileNames.Add(Path.GetFileName(item.FilePath));
        item.Comment = Comment;
        item.Tags = Tags;
        _items.Add(item);
        SetDirtyFlag();
    }

    /// <summary>
    /// Follows the same renaming, linking and subscription steps as Add, but places the item at
    /// index.
    /// </summary>
    public void Insert(int index, IData item)
    {
        ArgumentNullException.ThrowIfNull(item);

        var names = Items.Select(i => i.Name);
        if (names.Contains(item.Name))
        {
            int selector = 1;
            while (names.Contains($"{item.Name} ({selector})"))
                selector++;
            item.Name = $"{item.Name} ({selector})";
        }
        item.ParentId = Id;
        if (item is IMutableData data)
            data.PropertyChanged += Data_PropertyChanged;
        if (item.FilePath != null)
            FileNames.Add(Path.GetFileName(item.FilePath));
        item.Comment = Comment;
        item.Tags = Tags;
        _items.Insert(index, item);
        SetDirtyFlag();
    }

    public void Remove(IData item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Removing an item that is not in the set does nothing and leaves the set clean.
        if (Items.Contains(item))
        {
            _items.Remove(item);
            if (item is IMutableData data)
                data.PropertyChanged -= Data_PropertyChanged;
            SetDirtyFlag();
        }
    }

    /// <summary>
    /// Unlike Add, newData keeps its own name, parent, comment and tags; only the event
    /// subscriptions are swapped.
    /// </summary>
    public void Replace(IData oldData, IData newData)
    {
        ArgumentNullException.ThrowIfNull(oldData);
        ArgumentNullException.ThrowIfNull(newData);

        if (oldData is IMutableData oldMutableData)
            oldMutableData.PropertyChanged -= Data_PropertyChanged;

        if (newData is IMutableData newMutableData)
            newMutableData.PropertyChanged += Data_PropertyChanged;

        var index = Items.IndexOf(oldData);
        _items[index] = newData;
        SetDirtyFlag();
    }

    public bool Contains(IData data) => _items.Contains(data);

    #region Tagging

    /// <summary>
    /// The setter is init-only; after construction, tags change only through AddTag and RemoveTag.
    /// </summary>
    public HashSet<string> Tags
    {
        get => _tags;
        init
        {
            _tags = value;
            OnPropertyChanged(nameof(Tags));
        }
    }

    /// <summary>
    /// Both interfaces expose the same set, read-only.
    /// </summary>
    IReadOnlySet<string> IDataSet.Tags => Tags;

    IReadOnlySet<string> ITaggable.Tags => Tags;

    public void AddTag(string tag)
    {
        // Null or empty tags are ignored, and adding a tag that is already present does not dirty
        // the set.
        if (string.IsNullOrEmpty(tag))
            return;
        if (_tags.Add(tag))
            SetDirtyFlag();
    }

    public void RemoveTag(string tag)
    {
        if (_tags.Remove(tag))
            SetDirtyFlag();
    }

    #endregion Tagging

    /// <summary>
    /// Detaches the handlers first, then disposes disposable items and empties the list. The
    /// finally block forces a collection even if an item's Dispose throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            foreach (var d in Items.OfType<IMutableData>())
                d.PropertyChanged -= Data_PropertyChanged;
            foreach (var d in Items.OfType<IDisposable>())
                d.Dispose();

            _items.Clear();
        }
        finally
        {
            GC.Collect();
        }
    }

    public void AddLogMessage(string msg)
    {
        // Each entry is prefixed with the local time.
        Log.Add($"{DateTime.Now} - {msg}");
        SetDirtyFlag();
        OnPropertyChanged(nameof(Log));
    }

    /// <summary>
    /// Returns a new array on every call, as do ImageSequences and Waveforms, which use it.
    /// </summary>
    public T[] GetItems<T>() => Items.OfType<T>().ToArray();

    public void EnableChangeTracking() => _trackChanges = true;

    public void DisableChangeTracking() => _trackChanges = false;

    private void SetDirtyFlag()
    {
        // With tracking off, nothing is marked as modified.
        if (!_trackChanges) return;
        DateModified = DateTime.Now;
        OnPropertyChanged(nameof(UnsavedChangesExist));
    }

    private void Data_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only date changes on an item can affect UnsavedChangesExist, so other properties are
        // ignored.
        if (e.PropertyName is (nameof(DateModified)) or nameof(DateSaved))
            OnPropertyChanged(nameof(UnsavedChangesExist));
    }
}
