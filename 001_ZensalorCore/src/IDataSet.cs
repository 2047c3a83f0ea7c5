using System.Collections.ObjectModel;

namespace Zensalor.Core
{
    /// <summary>
    /// Represents a single logical acquisition.
    /// </summary>
    public interface IDataSet
    {
        /// <summary>
        /// Gets a unique identifier for this set.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets a displayable name for this set.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a comment about the data acquired in this set.
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Gets a collection of tags used to categorize this data set for querying.
        /// </summary>
        IReadOnlySet<string> Tags { get; }

        /// <summary>
        /// Gets the date this set was created.
        /// </summary>
        DateTime DateCreated { get; }

        /// <summary>
        /// Gets a collection of acquired items in this set.
        /// </summary>
        ReadOnlyObservableCollection<IData> Items { get; }

        /// <summary>
        /// Adds multiple data items.
        /// </summary>
        void AddRange(IEnumerable<IData> items);

        /// <summary>
        /// Adds a single data item.
        /// </summary>
        void Add(IData data);

        /// <summary>
        /// Inserts a data item at the specified index.
        /// </summary>
        void Insert(int index, IData data);

        /// <summary>
        /// Checks if the <see cref="IData"/> exists in this set.
        /// </summary>
        bool Contains(IData data);

        /// <summary>
        /// Removes a data item from the set.
        /// </summary>
        void Remove(IData data);

        /// <summary>
        /// Removes the old data and adds the new data.
        /// </summary>
        void Replace(IData oldData, IData newData);
    }
}
