namespace Zensalor.Core
{
    /// <summary>
    /// Represents an object that has one or more unique strings that identify an object with a unique purpose.
    /// </summary>
    public interface ITaggable
    {
        /// <summary>
        /// Set semantics, so adding an existing tag leaves the tag collection unchanged.
        /// </summary>
        IReadOnlySet<string> Tags { get; }

        void AddTag(string tag);

        void RemoveTag(string tag);
    }
}
