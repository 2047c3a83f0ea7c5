/*
 * Tests the geometric value types. ImageScale is checked turning pixel lengths into millimetres,
 * and AffineTransformMatrix is split into angle, scale and translation and rebuilt. DistortionInfo
 * is validated and round-tripped through System.Text.Json. Scalar and vector fields are checked
 * for row-major indexing and CSV output.
 */
using System.Numerics;
using System.Text.Json;
using Zensalor.Core;
using Zensalor.Core.Analysis;
using Zensalor.Core.Drawing;

namespace Zensalor.Tests;

public class ScaleAndFieldTests
{
    [Fact]
    public void ImageScaleMeasuresLinesPathsAndPoints()
    {
        // The line is sqrt(120² + 160²) = 200 px long, so 10 mm over 200 px gives 0.05 mm per
        // pixel.
        var scale = ImageScale.FromLine(new Line2D(new Point2D(0, 0), new Point2D(120, 160)), 10);
        Assert.Equal(0.05, scale.PixelWidthMillimeters, 12);
        Assert.True(scale.IsIsotropic && scale.IsValid);

        // 10 mm across 200 px gives 0.05, and 20 mm down 100 px gives 0.2.
        var rect = ImageScale.FromRect(new Zensalor.Core.Drawing.Rectangle(0, 0, 200, 100), 10, 20);
        Assert.Equal((0.05, 0.2), (rect.PixelWidthMillimeters, rect.PixelHeightMillimeters));
        // Axes are scaled separately: dx 6 becomes 0.3 mm and dy 4 becomes 0.8 mm before the
        // hypotenuse is taken.
        Assert.Equal(Math.Sqrt(0.3 * 0.3 + 0.8 * 0.8), rect.GetMillimeters(new Line2D(new Point2D(1, 1), new Point2D(7, 5))), 12);
        Assert.Equal(0.05 * 3 + 0.2 * 2, rect.GetMillimeters(new Polyline([new Point2D(0, 0), new Point2D(3, 0), new Point2D(3, 2)])), 12);
        Assert.Equal(0.2 * 4, rect.GetMillimeters([new Point(1, 1), new Point(1, 5)]), 12);
        // A single-vertex polyline has length zero.
        Assert.Equal(0, rect.GetMillimeters(new Polyline([new Point2D(1, 1)])));
        Assert.False(new ImageScale().IsValid);
    }

    [Fact]
    public void AffineMatrixRoundTripsThroughItsArray()
    {
        var angle = 2 * Math.PI / 3;
        // A rotation of 120 degrees scaled by 2, with translation (5, -3).
        var matrix = new AffineTransformMatrix(new double[,]
        {
            { 2 * Math.Cos(angle), -2 * Math.Sin(angle), 5 },
            { 2 * Math.Sin(angle), 2 * Math.Cos(angle), -3 }
        });
        Assert.Equal(angle, matrix.Angle, 12);
        Assert.Equal(2, matrix.Scale, 12);
        Assert.Equal((5.0, -3.0), (matrix.TranslationX, matrix.TranslationY));
        var array = matrix.Get2dArray();
        Assert.Equal(2 * Math.Cos(angle), array[0, 0], 12);
        Assert.Equal(2 * Math.Sin(angle), array[1, 0], 12);
        Assert.True(new AffineTransformMatrix().IsIdentity());
        Assert.False(matrix.IsIdentity());
    }

    [Fact]
    public void DistortionInfoChecksItsShapesAndRoundTripsAsJson()
    {
        var info = new DistortionInfo { CameraMatrix = new double[,] { { 1, 0, 2 }, { 0, 1, 3 }, { 0, 0, 1 } }, DistortionCoefficients = [0.1, 0, 0, 0, 0.2] };
        Assert.True(info.IsValid());
        var read = JsonSerializer.Deserialize<DistortionInfo>(JsonSerializer.Serialize(info));
        Assert.Equal(info.CameraMatrix, read.CameraMatrix);
        Assert.Equal(info.DistortionCoefficients, read.DistortionCoefficients);

        var badMatrix = new DistortionInfo { CameraMatrix = new double[2, 3], DistortionCoefficients = new double[5] };
        Assert.False(badMatrix.IsValid());
        // A 2x3 camera matrix fails, and the exception message names the required 3x3 shape.
        Assert.Contains("3x3", Assert.Throws<ArgumentException>(badMatrix.ThrowIfInvalid).Message);
        var badCoefficients = new DistortionInfo { CameraMatrix = new double[3, 3], DistortionCoefficients = new double[4] };
        Assert.Contains("length must be 5", Assert.Throws<ArgumentException>(badCoefficients.ThrowIfInvalid).Message);
    }

    [Fact]
    public void FieldsReadRowMajorAndWriteCsv()
    {
        var scalar = new ScalarField<float>([1, 2, 3, 4, 5, 6], 3, 2, "speed", "mm/s");
        // GetValue(2, 1) is index 1 * 3 + 2 = 5, which holds 6.
        Assert.Equal(6, scalar.GetValue(2, 1));
        // With the header flag, name, size and units come first. Each data row ends with a
        // trailing comma.
        Assert.Equal("Name,speed\nWidth,3\nHeight,2\nUnits,mm/s\n1,2,3,\n4,5,6,\n", scalar.ToCsv(true).Replace("\r", ""));
        Assert.Throws<ArgumentException>(() => new ScalarField<float>([1, 2, 3], 2, 2));

        var vectors = new VectorField([new(1, 2), new(3, 4), new(5, 6), new(7, 8)], 2, 2, "flow");
        Assert.Equal(new Vector2(5, 6), vectors.GetValue(0, 1));
        // The rows are row, column, x and y, so index 2 (row 1, column 0) holds (5, 6).
        Assert.Equal("0,0,1,2\n0,1,3,4\n1,0,5,6\n1,1,7,8\n", vectors.ToCsv().Replace("\r", ""));
        Assert.Contains("Row,Col,v.x,v.y", vectors.ToCsv(true));
    }
}
