namespace Zensalor.Core.Analysis
{
    /// <summary>
    /// Combines selection with an ordered vertex list, and pixel sampling follows that vertex
    /// order.
    /// </summary>
    public interface ILine : ISelectable, IEditableShape
    {
        /// <summary>
        /// Gets the length of the line in pixels.
        /// </summary>
        double GetLength();

        /// <summary>
        /// Gets each pixel that corresponds to the coordinates along the line.
        /// </summary>
        List<Point2D> GetPointsAlongLine();
    }
}
