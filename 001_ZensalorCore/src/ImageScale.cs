/*
 * Stores how many millimeters one pixel spans on each axis and turns pixel distances into
 * millimeter distances. The factory methods derive the scale from a feature of known length. Every
 * GetMillimeters overload ends in the coordinate version, which scales x and y separately before
 * taking the Euclidean length, so scales that differ per axis are measured correctly. The
 * parameterless constructor leaves both axes at zero, which IsValid rejects.
 */
using Zensalor.Core.Analysis;
using Zensalor.Core.Drawing;
using System;
using System.Text.Json.Serialization;

namespace Zensalor.Core;

/// <summary>
/// A record structure for pixel dimensions, in millimeters. Allows for
/// easy calculations between pixel distance and millimeter distance.
/// </summary>
public readonly record struct ImageScale
{
    [JsonConstructor]
    public ImageScale(double pixelWidthMillimeters, double pixelHeightMillimeters = 0)
    {
        PixelWidthMillimeters = pixelWidthMillimeters;
        // A height of zero or less means square pixels: new ImageScale(0.05) gives 0.05 mm on both
        // axes.
        PixelHeightMillimeters = ( pixelHeightMillimeters > 0 )
            ? pixelHeightMillimeters
            : pixelWidthMillimeters;
    }

    public ImageScale()
    {
        PixelWidthMillimeters = 0;
        PixelHeightMillimeters = 0;
    }

    public static ImageScale FromLine(Line2D line, double lengthMillimeters)
    {
        var px = line.GetLength();
        // A 100-pixel line known to be 5 mm long gives 0.05 mm per pixel on both axes; a
        // zero-length line divides by zero.
        var res = lengthMillimeters / px;
        return new ImageScale( res, res );
    }

    public static ImageScale FromRect(Rectangle rect, double widthMillimeters, double heightMillimeters)
    {
        return new ImageScale( widthMillimeters / rect.Width, heightMillimeters / rect.Height );
    }

    public double PixelWidthMillimeters { get; init; }

    public double PixelHeightMillimeters { get; init; }

    [JsonIgnore]
    public bool IsIsotropic => PixelWidthMillimeters == PixelHeightMillimeters;

    [JsonIgnore]
    public bool IsValid => PixelWidthMillimeters > 0
        && PixelHeightMillimeters > 0;

    public double GetMillimeters(Line2D line)
    {
        return GetMillimeters( line.P1, line.P2 );
    }

    public double GetMillimeters(Polyline path)
    {
        double output = 0;
        var vertices = path.Vertices;
        // Adds up the consecutive segment lengths without closing the path, and a path with fewer
        // than two vertices gives 0.
        for( var i = 0; i < vertices.Count - 1; i++ )
        {
            output += GetMillimeters( vertices[i].X, vertices[i].Y, vertices[i + 1].X, vertices[i + 1].Y );
        }
        return output;
    }

    public double GetMillimeters(Point[] path)
    {
        double output = 0;
        for( var i = 0; i < path.Length - 1; i++ )
        {
            output += GetMillimeters( path[i].X, path[i].Y, path[i + 1].X, path[i + 1].Y );
        }
        return output;
    }

    public double GetMillimeters(Point2D p1, Point2D p2)
    {
        return GetMillimeters( p1.X, p1.Y, p2.X, p2.Y );
    }

    public double GetMillimeters(double x1, double y1, double x2, double y2)
    {
        // With 0.1 mm per pixel on both axes, a step of 3 px in x and 4 px in y gives 0.3 and 0.4
        // mm, so the result is 0.5 mm.
        var dx = ( x2 - x1 ) * PixelWidthMillimeters;
        var dy = ( y2 - y1 ) * PixelHeightMillimeters;
        return System.Math.Sqrt( ( dx * dx ) + ( dy * dy ) );
    }
}
