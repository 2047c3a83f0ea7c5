namespace Zensalor.Core.Drawing;

/// <summary>
/// An integer pixel coordinate.
/// </summary>
public readonly record struct Point(int X, int Y);
