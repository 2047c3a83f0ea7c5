namespace Zensalor.Core.Analysis
{
    /// <summary>
    /// Provides methods for adding and removing vertices.
    /// </summary>
    public interface IEditableShape : IShape
    {
        /// <summary>
        /// Gets all vertex points in this shape ordered from first to last.
        /// </summary>
        IReadOnlyList<Point2D> Vertices { get; }
    }
}
