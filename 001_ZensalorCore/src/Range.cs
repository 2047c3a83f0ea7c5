/*
 * An immutable Min/Max pair; IsValid accepts Min equal to Max, so the default (default, default)
 * range counts as valid.
 */
using System;

namespace Zensalor.Core;

public readonly record struct Range<T>( T Min, T Max ) where T : IComparable<T>
{
    public Range()
        : this( default, default )
    {}

    public override string ToString()
    {
        return $"[{Min} - {Max}]";
    }

    public bool IsValid()
    {
        return Min.CompareTo( Max ) <= 0;
    }
}
