namespace Zensalor.Core.Analysis;

/// <summary>
/// A mask of one byte per pixel, row by row; a 0 byte excludes the pixel.
/// </summary>
public class BinaryMask : Shape
{
    private readonly byte[] _values;

    public BinaryMask(byte[] values, int width, int height)
    {
        _values = values;
        Width = width;
        Height = height;
    }

    public int Width { get; }

    public int Height { get; }

    public ReadOnlyMemory<byte> Values => _values;

    public byte[] GetByteArray() => _values.ToArray();

    /// <summary>
    /// Returns the mask as a width x height array: the part that overlaps this mask is copied,
    /// the rest is 0.
    /// </summary>
    public byte[] GetByteArray(int width, int height)
    {
        var result = new byte[width * height];
        var rowLength = Math.Min(width, Width);
        for (var y = 0; y < Math.Min(height, Height); y++)
            Array.Copy(_values, y * Width, result, y * width, rowLength);
        return result;
    }

    /// <summary>
    /// Replaces the contents of the mask with the given bytes.
    /// </summary>
    public void Overwrite(byte[] values)
    {
        values.CopyTo(_values, 0);
        OnPropertyChanged(nameof(Values));
    }
}
