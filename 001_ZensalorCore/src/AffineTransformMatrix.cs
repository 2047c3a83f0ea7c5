/*
 * Holds a rotation, a uniform scale and a translation as four numbers that serialize on their own,
 * and converts them to and from the 2x3 matrix form. The array constructor reads only the first
 * row's two rotation terms and the last column. Get2dArray rebuilds the whole matrix from the four
 * numbers, so a matrix of that form comes back unchanged after a round trip.
 */
using System;
using System.Text.Json.Serialization;

namespace Zensalor.Core;

/// <summary>
/// A serializable, lightweight instance of an affine transformation matrix.
/// </summary>
public record struct AffineTransformMatrix
{
    public AffineTransformMatrix(double[,] values)
    {
        var a = values[0, 0];
        var b = values[0, 1];
        // Since values[0,1] holds -Scale*sin(Angle), negating b recovers the sine term; for a = 0,
        // b = -2 this gives Angle = pi/2 and Scale = 2.
        Angle = System.Math.Atan2(-b, a);
        // The angle carries the sign of a, so the scale stays positive.
        Scale = System.Math.Sqrt(( a * a ) + ( b * b ));
        TranslationX = values[0, 2];
        TranslationY = values[1, 2];
    }

    public AffineTransformMatrix()
    {
        Angle = 0;
        Scale = 1.0;
        TranslationX = 0;
        TranslationY = 0;
    }

    [JsonConstructor]
    public AffineTransformMatrix(double angle, double scale, double translationX, double translationY)
    {
        Angle = angle;
        Scale = scale;
        TranslationX = translationX;
        TranslationY = translationY;
    }

    public double Angle { get; init; }

    public double Scale { get; init; }

    public double TranslationX { get; init; }

    public double TranslationY { get; init; }

    public bool IsIdentity()
    {
        // The comparison is exact, so an angle left at a tiny nonzero value after a round trip
        // counts as not the identity.
        return Angle == 0 && Scale == 1.0 && TranslationX == 0 && TranslationY == 0;
    }

    public double[,] Get2dArray()
    {
        double cosx = Scale * System.Math.Cos( Angle );
        double sinx = Scale * System.Math.Sin( Angle );

        return new double[,]
        {
            { cosx, -sinx, TranslationX },
            { sinx, cosx, TranslationY }
        };
    }
}
