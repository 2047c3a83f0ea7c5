namespace Zensalor.Core.Analysis;

/// <summary>
/// A rectangular region of interest; (X, Y) is its top-left corner.
/// </summary>
public class Rectangle : Shape
{
    public Rectangle(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public double X { get; }

    public double Y { get; }

    public double Width { get; }

    public double Height { get; }
}
