/*
 * Wraps a flat row-major array as a width-by-height grid of numbers with a name and units. The
 * constructor rejects an array whose length is not width times height. GetValues and GetSpan hand
 * out the stored array itself rather than a copy. ToCsv writes one text line per row.
 */
using System.Numerics;

namespace Zensalor.Core;

/// <summary>
/// A numerical representation of values for each image pixel.
/// </summary>
public class ScalarField<T> : IArray2D<T> where T : INumber<T>, IMinMaxValue<T>
{
    private readonly T[] _values;
    /// <summary>
    /// Each read builds a new 0x0 field named "no data".
    /// </summary>
    public static ScalarField<T> Empty => new( System.Array.Empty<T>(), 0, 0, "no data" );

    /// <param name="values">Should be in row-major format.</param>
    /// <exception cref="System.ArgumentNullException"></exception>
    /// <exception cref="System.ArgumentException"></exception>
    public ScalarField(T[] values, int width, int height, string name = "", string units = "" )
    {
        _values = values ?? throw new System.ArgumentNullException( "values" );
        if( values.Length != width * height )
        {
            throw new System.ArgumentException( "Array length != width * height" );
        }
        Name = name;
        Width = width;
        Height = height;
        Units = units;
    }

    public int Width { get; }

    public int Height { get; }

    public string Units { get; }

    public string Name { get; set; }


    public T GetValue(int x, int y)
    {
        // Row-major indexing: with Width 4, (x = 1, y = 2) reads element 9.
        return _values[( y * Width ) + x];
    }

    public ulong GetSize()
    {
        // Counts bytes, casting to ulong before multiplying so large grids do not overflow int; a
        // 100x50 float field gives 20000.
        return (ulong)Width * (ulong)Height * (ulong)System.Runtime.InteropServices.Marshal.SizeOf< T >();
    }

    public T[] GetValues()
    {
        // Writes to this array change the field itself.
        return _values;
    }

    public System.ReadOnlySpan<T> GetSpan()
    {
        return _values;
    }

    /// <summary>
    /// Get the CSV data, as a string
    /// </summary>
    /// <param name="withHeader">Whether to include metadata in header.</param>
    public string ToCsv(bool withHeader = false)
    {
        System.Text.StringBuilder builder = new();

        if( withHeader )
        {
            builder.AppendLine( $"Name,{Name}" );
            builder.AppendLine( $"Width,{Width}" );
            builder.AppendLine( $"Height,{Height}" );
            builder.AppendLine( $"Units,{Units}" );
        }

        for( int y = 0; y < Height; y++ )
        {
            for( int x = 0; x < Width; x++ )
            {
                builder.Append( _values[x + ( y * Width )] );
                // Every value, including the last in a row, is followed by a comma, so each line
                // ends with a trailing comma.
                builder.Append( ',' );
            }

            builder.AppendLine();
        }

        return builder.ToString();
    }
}
