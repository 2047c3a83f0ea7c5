/*
 * Builds one classic TIFF image directory from tags set one at a time, then writes it at the
 * stream's current position, followed immediately by the frame's pixels. SetTag encodes each value
 * according to Tiff.Tags and grows a running directory size. Write uses that size to work out
 * where the pixels land and fills in the StripOffsets tag and the next-directory offset from it.
 * Every tag must be set before Write is called, because the offsets depend on the final size.
 */
using Zensalor.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zensalor.Framework.IO
{
    public class TiffDirectory
    {
        /// <summary>
        /// Byte length of the directory as written: 2 for the count, 4 for the next offset, and 12
        /// per tag.
        /// </summary>
        protected ulong _directorySize;
        protected ulong _numberOfTags;
        private List<TiffTag> _tags;

        public TiffDirectory()
        {
            _directorySize = 2 + 4 ; //(2 bytes for tag count) + (4 bytes for next directory addr)
            _tags = new List<TiffTag>();
        }

        /// <summary>
        /// Only LONG tags with one value and SHORT tags with one or two values can be encoded;
        /// other types and counts throw NotSupportedException. Values are unboxed, so a LONG needs
        /// a boxed uint and a SHORT needs a boxed ushort.
        /// </summary>
        public virtual void SetTag(Tiff.TagIds id, params object[] values)
        {
            var info = Tiff.GetTagInfo(id);
            var tag = new TiffTag
            {
                Id = (ushort)id,
                Type = (ushort)info.Type,
                Count = (uint)info.Count,
            };

            if (info.Type == Tiff.TagTypes.LONG)
            {
                if (tag.Count == 1)
                {
                    tag.Value = (uint)values[0];
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            else if (info.Type == Tiff.TagTypes.SHORT)
            {
                if (tag.Count == 1)
                {
                    tag.Value = (ushort)values[0];
                }
                else if (tag.Count == 2)
                {
                    // Two SHORT values share the 32-bit value field, with the first value in the
                    // low half. Example: PageNumber 3 of 10 gives 0x000A0003.
                    tag.Value = (((uint)(ushort)(values[1])) << 16) | (ushort)values[0];
                }
                else
                    throw new NotSupportedException();
            }
            else
            {
                throw new NotSupportedException();
            }
            // Tags are written in the order they were added, not sorted by id.
            _tags.Add(tag);
            _directorySize += 12;
            _numberOfTags++;
        }

        public virtual void Write(Stream stream, byte[] imageBytes, bool isLast)
        {
            // The pixels start right after the directory. Example: a directory at 1008 with 14
            // tags (174 bytes) puts the pixels at 1182.
            var imageDataOffset = (ulong)stream.Position + _directorySize;
            stream.Write(BitConverter.GetBytes((ushort)_numberOfTags),0, 2);
            for (int i = 0; i < _tags.Count; i++)
            {
                var tag = _tags[i];
                //the 'Strip Offsets' tag needs special handling
                if (tag.Id == (ushort)Tiff.TagIds.StripOffsets)
                {
                    tag.Value = (uint)imageDataOffset;
                }
                var b = NativeMethods.GetStructBytes(tag);
                stream.Write(b, 0, b.Length);
            }
            // The next directory follows this frame's pixels: 1182 plus 524,288 bytes gives
            // 525,470. A zero value ends the chain after the last frame.
            var nextOffset = (uint)(isLast ? 0 : (uint)imageDataOffset + imageBytes.Length);
            stream.Write(BitConverter.GetBytes(nextOffset), 0, 4);
            stream.Write(imageBytes, 0, imageBytes.Length);
        }
    }
}
