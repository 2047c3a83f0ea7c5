/*
 * Width-by-height grid of 2-D vectors with units, readable as a list or per point.
 */
using System.Collections.Generic;

namespace Zensalor.Core
{
    public interface IVectorField
    {
        IReadOnlyList<Vector> Vectors { get; }

        int Width { get; }
        int Height { get; }

        Vector GetVector(int x, int y);

        string Units { get; }
    }
}
