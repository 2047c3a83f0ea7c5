namespace Zensalor.Core.Drawing;

/// <summary>
/// An integer width and height in pixels.
/// </summary>
public readonly record struct Size(int Width, int Height);
