namespace Zensalor.Core.Analysis;

/// <summary>
/// An open path through its vertices, in the given order.
/// </summary>
public class Polyline : Shape
{
    public Polyline(Point2D[] vertices)
    {
        Vertices = vertices;
    }

    public IReadOnlyList<Point2D> Vertices { get; }
}
