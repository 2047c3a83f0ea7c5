namespace Zensalor.Core.Analysis;

/// <summary>
/// A straight line between two points.
/// </summary>
public class Line2D : Shape
{
    public Line2D(Point2D p1, Point2D p2)
    {
        P1 = p1;
        P2 = p2;
    }

    public Point2D P1 { get; }

    public Point2D P2 { get; }

    /// <summary>
    /// Euclidean length in pixels.
    /// </summary>
    public double GetLength() => Math.Sqrt(Math.Pow(P2.X - P1.X, 2) + Math.Pow(P2.Y - P1.Y, 2));
}
