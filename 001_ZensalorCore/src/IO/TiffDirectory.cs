/*
 * Builds one classic TIFF image directory and writes it together with its pixel data. SetTag
 * appends 12-byte entries checked against Tiff.TagInfos and grows the directory size, and Write
 * uses that size to place the image right after the directory, filling in StripOffsets and the
 * next-directory link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zensalor.Core.Drawing;

namespace Zensalor.Core.IO
{
    public class TiffDirectory
    {
        protected ulong _directorySize;
        protected ulong _numberOfTags;
        private readonly List<TiffTag> _tags;

        public TiffDirectory()
        {
            // Six bytes before any tag: the 2-byte tag count and the 4-byte next-directory offset.
            _directorySize = 6;
            _tags = new List<TiffTag>();
        }

        public virtual void SetTag(Tiff.TagIds id, params object[] values)
        {
            var tagInfo = Tiff.TagInfos[id];

            var tag = new TiffTag()
            {
                Id = (ushort)id,

                Type = (ushort)tagInfo.Type,

                Count = (uint)tagInfo.Count
            };

            if (values.Length != tagInfo.Count)
            {
                throw new ArgumentException("Unexpected value count");
            }

            if (tagInfo.Type == Tiff.TagTypes.LONG)
            {
                if (tag.Count == 1)
                {
                    // Values are unboxed to the exact type, so callers pass a uint here or a
                    // ushort below, hence the casts at the call sites; any other boxed type throws
                    // InvalidCastException.
                    tag.Value = (uint)values[0];
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            else if (tagInfo.Type == Tiff.TagTypes.SHORT)
            {
                if (tag.Count == 1)
                {
                    tag.Value = (ushort)values[0];
                }
                else if (tag.Count == 2)
                {
                    // Two SHORTs share the 4-byte value field, the first in the low half: page 3
                    // of 10 stores (10 << 16) | 3 = 655363.
                    tag.Value = (uint)((ushort)values[1] << 16 | (ushort)values[0]);
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            else
            {
                throw new NotSupportedException();
            }

            _tags.Add(tag);
            _directorySize += 12;
            _numberOfTags++;
        }

        public virtual void Write(Stream stream, byte[] imageBytes, bool isLast)
        {
            //Calculate the offset for this image.
            ulong imageOffset = (ulong)(stream.Position + (long)_directorySize);

            // Only the low two bytes of the count are written, the classic count size, on a
            // little-endian host.
            stream.Write(BitConverter.GetBytes(_numberOfTags), 0, sizeof(ushort));

            for (int i = 0; i < _tags.Count; i++)
            {
                var tag = _tags[i];
                if (tag.Id == (int)Tiff.TagIds.StripOffsets)
                    tag.Value = (uint)imageOffset;

                byte[] rawTagBytes = NativeMethods.GetStructBytes(tag);
                stream.Write(rawTagBytes, 0, rawTagBytes.Length);
            }

            // The next directory follows this image's data: a 524288-byte image at 182 gives
            // 524470.
            uint nextIFD = (uint)(isLast ? 0 : (uint)imageOffset + imageBytes.Length);
            stream.Write(BitConverter.GetBytes(nextIFD), 0, 4);  //Offset to next IFD (points to the directory following this image's data)

            stream.Write(imageBytes, 0, imageBytes.Length);
        }
    }
}
