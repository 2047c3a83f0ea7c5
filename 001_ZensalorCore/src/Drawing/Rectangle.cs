namespace Zensalor.Core.Drawing;

/// <summary>
/// An integer rectangle on an image, with (X, Y) as its top-left pixel.
/// </summary>
public readonly record struct Rectangle(int X, int Y, int Width, int Height)
{
    /// <summary>
    /// True when the two areas share at least one pixel, so a non-empty rectangle intersects
    /// itself.
    /// </summary>
    public bool IntersectsWith(Rectangle other) =>
        other.X < X + Width && X < other.X + other.Width &&
        other.Y < Y + Height && Y < other.Y + other.Height;
}
