/*
 * Pairs the field type and value count that Tiff.TagInfos assigns to a tag, which
 * TiffDirectory.SetTag enforces.
 */
using System;
using Zensalor.Core.Drawing;

namespace Zensalor.Core.IO
{
    public class TiffTagInfo
    {
        public TiffTagInfo(Tiff.TagTypes type, int count)
        {
            Type = type;
            Count = count;
        }

        public Tiff.TagTypes Type { get; }

        public int Count { get; }
    }
}
