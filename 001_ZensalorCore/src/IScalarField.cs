/*
 * Width-by-height grid of typed values with units, read per point or all at once.
 */
namespace Zensalor.Core
{
    public interface IScalarField<T>
    {
        int Width { get; }

        int Height { get; }

        string Units { get; }

        T GetValue(int x, int y);

        T[] GetValues();
    }
}
