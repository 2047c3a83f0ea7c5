/*
 * Describes a named area that reports its area, tests whether a point lies inside, and rasterizes
 * itself into a byte mask, either returned or written into a caller-supplied buffer.
 */
namespace Zensalor.Core.Analysis
{
    public interface ISurface
    {
        string Name { get; set; }

        double GetArea();

        byte[] GetMask(int imageWidth, int imageHeight);

        void GetMask(int imageWidth, int imageHeight, byte[] mask);

        bool IsInside(double x, double y);
    }
}
