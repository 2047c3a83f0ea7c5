using System.ComponentModel;

namespace Zensalor.Core
{
    /// <summary>
    /// Represents a single type of analytical data with user-definable metadata.
    /// </summary>
    public interface IData
    {
        /// <summary>
        /// Gets or sets a displayable name for this data.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets a unique identifier for this data.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the data in which this data was created from.
        /// </summary>
        Guid ParentId { get; set; }

        /// <summary>
        /// Gets or sets the date this data was created. This value is stored as UTC.
        /// </summary>
        DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets a user-defined comment about this data.
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// Gets or sets a collection of tags used to categorize this data for querying.
        /// </summary>
        IReadOnlySet<string> Tags { get; set; }

        /// <summary>
        /// Gets or sets a list of commands historically applied to this data to create a sort-of audit log.
        /// </summary>
        IReadOnlyList<string> History { get; set; }

        /// <summary>
        /// Gets or sets the path to this data within data set.
        /// </summary>
        string FilePath { get; set; }
    }

    /// <summary>
    /// Represents a file-backed <see cref="IData"/> with user-defined metadata and file information.
    /// </summary>
    public interface IMutableData : IData, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the date this data was modified from the original created date.
        /// This value is stored as UTC.
        /// </summary>
        DateTime DateModified { get; set; }

        /// <summary>
        /// Gets or sets the date this data was saved on disk. This value is stored as UTC.
        /// </summary>
        DateTime DateSaved { get; set; }
    }
}
