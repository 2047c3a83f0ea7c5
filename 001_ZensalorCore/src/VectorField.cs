/*
 * Stores a flat row-major array of 2D vectors as a width-by-height grid with a name and units.
 * Unlike ScalarField, the constructor does not compare the array length with width times height.
 * ToCsv writes one line per vector with its row and column.
 */
using System.Numerics;

namespace Zensalor.Core;

public class VectorField : IArray2D<Vector2>
{
    private readonly Vector2[] _vectors;
    public static VectorField Empty => new( System.Array.Empty<Vector2>(), 0, 0, "" );
    public string Units { get; } = string.Empty;

    public VectorField(Vector2[] vectors, int width, int height, string name = "", string units = "")
    {
        _vectors = vectors ?? throw new System.ArgumentNullException( "vectors" );
        Name = name;
        Width = width;
        Height = height;
        Units = units;
    }

    public string Name { get; set; }

    public int Width { get; }

    public int Height { get; }

    public ulong GetSize()
    {
        // Each Vector2 is two 4-byte floats, so 1000 vectors give 8000 bytes; the count comes from
        // the array length, not Width times Height.
        return (ulong)_vectors.Length * 4ul * 2ul;
    }

    public Vector2 GetValue( int x, int y )
    {
        return _vectors[( y * Width ) + x];
    }

    public Vector2[] GetValues()
    {
        return _vectors;
    }

    public System.ReadOnlySpan<Vector2> GetSpan()
    {
        return _vectors;
    }

    /// <summary>
    /// Get the 'cardinal axes' CSV data, as a string
    /// </summary>
    /// <param name="writeHeader">Whether to include metadata in header.</param>
    public string ToCsv(bool writeHeader = false)
    {
        System.Text.StringBuilder builder = new();
        if( writeHeader )
        {
            builder.AppendLine( $"Name,{Name}" );
            builder.AppendLine( $"Width,{Width}" );
            builder.AppendLine( $"Height,{Height}" );
            builder.AppendLine( $"Units,{Units}" );
            // The blank line separates the metadata from the column titles that follow.
            builder.AppendLine( ",,," );
            builder.AppendLine( "Row,Col,v.x,v.y" );
        }

        int col = 0;
        int row = 0;
        for( int i = 0; i < _vectors.Length; i++ )
        {
            builder.AppendLine( $"{row},{col},{_vectors[i].X},{_vectors[i].Y}" );
            // Row and column are counted rather than divided out: with Width 3, vector 4 is
            // written as row 1, column 1.
            if( ++col >= Width )
            {
                col = 0;
                row++;
            }
        }

        return builder.ToString();
    }
}
