namespace Zensalor.Core.Analysis;

/// <summary>
/// A closed area bounded by its vertices, in the given order.
/// </summary>
public class Polygon : Shape
{
    public Polygon(Point2D[] vertices)
    {
        Vertices = vertices;
    }

    public IReadOnlyList<Point2D> Vertices { get; }
}
