using System.ComponentModel;

namespace Zensalor.Core.Analysis
{
    /// <summary>
    /// Represents a surface area on a 2D plane that can be filled and analyzed.
    /// </summary>
    public interface ISurface2D : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the number of points on the edge of the surface gets changed.
        /// </summary>
        event EventHandler AreaChanged;

        /// <summary>
        /// Gets or sets the name of this surface. Used to identify one ROI vs another.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the area in pixels squared, including partial pixels.
        /// </summary>
        double GetArea();

        /// <summary>
        /// Fills an array, representing a mask, of the same size as the given width and height image confining the area to within this surface.
        /// </summary>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <param name="mask">The array to store the mask.</param>
        void FillByteArray(int imageWidth, int imageHeight, byte[] mask);

        /// <summary>
        /// Returns a byte array the same size as the given width and height image confining the area to within this surface.
        /// </summary>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        byte[] GetByteArray(int imageWidth, int imageHeight);

        /// <summary>
        /// Returns a boolean indicating whether a given pixel is inside the surface.
        /// </summary>
        /// <param name="x">The x coordinate of the pixel to test.</param>
        /// <param name="y">The y coordinate of the pixel to test.</param>
        bool IsInside(double x, double y);
    }
}
