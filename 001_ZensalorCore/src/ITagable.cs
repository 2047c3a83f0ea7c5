/*
 * Marks anything that carries a list of Tag objects.
 */
using System.Collections.Generic;

namespace Zensalor.Core
{
    public interface ITagable
    {
        List<Tag> Tags { get; }
    }
}
