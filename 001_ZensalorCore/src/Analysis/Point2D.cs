namespace Zensalor.Core.Analysis;

/// <summary>
/// A point on the image plane; a shape of its own and the vertex type of the other shapes.
/// </summary>
public class Point2D : Shape
{
    private double _x;
    private double _y;

    public Point2D(double x, double y)
    {
        _x = x;
        _y = y;
    }

    public double X
    {
        get => _x;
        set => SetField(ref _x, value);
    }

    public double Y
    {
        get => _y;
        set => SetField(ref _y, value);
    }
}
