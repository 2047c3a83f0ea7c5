namespace Zensalor.Core.Drawing;

/// <summary>
/// A 32-bit ARGB color value, stored as one unsigned integer (alpha in the highest byte).
/// </summary>
public readonly record struct Color(uint Argb)
{
    public static Color Magenta => new(0xFFFF00FF);

    public static Color FromArgb(uint argb) => new(argb);

    public int ToArgb() => unchecked((int)Argb);

    public static explicit operator uint(Color color) => color.Argb;

    public static explicit operator Color(uint argb) => new(argb);
}
