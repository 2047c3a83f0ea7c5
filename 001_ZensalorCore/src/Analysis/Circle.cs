namespace Zensalor.Core.Analysis;

/// <summary>
/// A circle given by its centre (X, Y) and a point on its rim.
/// </summary>
public class Circle : Shape
{
    public Circle(double x, double y, Point2D edge)
    {
        X = x;
        Y = y;
        Edge = edge;
    }

    public double X { get; }

    public double Y { get; }

    public Point2D Edge { get; }
}
