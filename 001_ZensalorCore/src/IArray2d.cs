namespace Zensalor.Core
{
    /// <summary>
    /// Represents a two-dimensional array with a name and physical dimensions.
    /// Data is stored in a one-dimensional array and uses row-major ordering.
    /// </summary>
    public interface IArray2D<T>
    {
        /// <summary>
        /// Gets the name of this array.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the width (number of columns) of the data contained in this array.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height (number of rows) of the data contained in this array.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the unit of measure for the numeric values contained in this array.
        /// </summary>
        string Units { get; }

        /// <summary>
        /// Gets the value at a specified zero-indexed coordinate.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        T GetValue(int x, int y);

        /// <summary>
        /// Returns a copy of all values in this array.
        /// </summary>
        T[] GetValues();

        /// <summary>
        /// Returns a view of all values in this array.
        /// </summary>
        ReadOnlySpan<T> GetSpan();
    }

    /// <summary>
    /// Represents a 3-dimensional data array with physical dimensions and a common unit of measure.
    /// Provides methods for slicing a z-plane as an <see cref="IArray2D{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of values in this array.</typeparam>
    public interface IArray3D<T>
    {
        /// <summary>
        /// Gets the size in the x dimension.
        /// </summary>
        int SizeX { get; }

        /// <summary>
        /// Gets the size in the y dimension.
        /// </summary>
        int SizeY { get; }

        /// <summary>
        /// Gets the size in the z dimension.
        /// </summary>
        int SizeZ { get; }

        /// <summary>
        /// Gets the units of measure for this data.
        /// </summary>
        string Units { get; }

        /// <summary>
        /// Returns the value at the specified zero-indexed coordinates.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        T GetValue(int x, int y, int z);

        /// <summary>
        /// Returns a z-plane as an <see cref="IArray2D{T}"/>.
        /// </summary>
        /// <param name="z">The zero-indexed z-plane.</param>
        IArray2D<T> GetSlice(int z);

        /// <summary>
        /// Returns a copy of all data in this array. The result is indexed as [z][y * width + x].
        /// </summary>
        T[][] GetValues();
    }
}
