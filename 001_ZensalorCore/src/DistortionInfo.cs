/*
 * Holds a camera matrix and lens distortion coefficients, and exposes the 3x3 matrix to JSON and
 * XML as a flat array of nine doubles. CameraMatrixData copies between the two shapes in row-major
 * order in both directions. IsValid and ThrowIfInvalid both require a 3x3 matrix and exactly five
 * coefficients.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Zensalor.Core;

public class DistortionInfo
{
    [JsonIgnore]
    [XmlIgnore]
    public double[,] CameraMatrix { get; init; }

    [XmlElement( "CameraMatrix" )]
    [JsonPropertyName( "CameraMatrix" )]
    public double[] CameraMatrixData
    {
        get => GetCameraMatrixData();
        init
        {
            if( value != null )
            {
                // A matrix already set by the CameraMatrix initializer is reused and overwritten;
                // otherwise a new one is made.
                CameraMatrix ??= new double[3, 3];
                // 72 bytes is nine 8-byte doubles in row-major order, so flat element 3 lands at
                // [1,0]; an array with fewer than nine elements makes BlockCopy throw.
                Buffer.BlockCopy( value, 0, CameraMatrix, 0, 72 );
            }
        }
    }

    public double[] DistortionCoefficients { get; init; }

    public bool IsValid()
    {
        return CameraMatrixIsValid()
            && DistortionCoefficientsAreValid();
    }

    private bool CameraMatrixIsValid()
    {
        return CameraMatrix != null
            && CameraMatrix.GetLength( 0 ) == 3
            && CameraMatrix.GetLength( 1 ) == 3;
    }

    private bool DistortionCoefficientsAreValid()
    {
        return DistortionCoefficients != null
            && DistortionCoefficients.Length == 5;
    }

    public void ThrowIfInvalid()
    {
        // The matrix is checked first, so when both parts are wrong only the matrix message is
        // thrown.
        if( !CameraMatrixIsValid() )
            throw new ArgumentException( "Camera matrix must be 3x3 size." );

        if( !DistortionCoefficientsAreValid() )
            throw new ArgumentException( "DistortionCoefficients length must be 5." );
    }

    // Hide this messy implementation abomination for public usage
    private double[] GetCameraMatrixData()
    {
        if( CameraMatrix is null )
            return null;

        // Each read returns a new copy, so changing the returned array leaves CameraMatrix
        // unchanged.
        double[] output = new double[9];
        Buffer.BlockCopy( CameraMatrix, 0, output, 0, 72 );
        return output;
    }
}
