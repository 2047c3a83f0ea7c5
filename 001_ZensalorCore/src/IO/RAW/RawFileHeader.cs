/*
 * Reads and writes the fixed 512-byte header of a raw image file, and derives from its width and
 * height where the background, reference and mask blocks start after it. Read accepts two layouts:
 * version 4 stores every field directly, while any other version stores a length-prefixed metadata
 * blob that ImageSequenceMetadata.FromByteArray decodes. Write always emits the version 4 layout,
 * so a header read from another version is converted when written back. The stream stays open,
 * positioned just after the fields read or written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zensalor.Core.Drawing;
using System.IO;
using Zensalor.Core.Compatibility;
using Rect = Zensalor.Core.Drawing.Rectangle;

namespace Zensalor.Core.IO.RAW
{
    public class RawFileHeader
    {
        /// <summary>
        /// Every offset getter counts from here, and Write checks that the fields and region table
        /// end before it.
        /// </summary>
        const int _imageDataOffset = 512;

        /// <summary>
        /// Defaults for a new header are version 4, a sampling time of one and zero pixel sizes;
        /// dimensions, bit depth, frame count and Regions are left for the caller to set.
        /// </summary>
        public RawFileHeader()
        {
            Version = 4;
            SamplingTime = 1.0;
            PixelWidth = 0;
            PixelHeight = 0;
        }

        public int Version { get; set; }

        public int BitDepth { get; set; }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public int FrameCount { get; set; }

        public double SamplingTime { get; set; }

        public double PixelWidth { get; set; }

        public double PixelHeight { get; set; }

        public IReadOnlyList<Drawing.Rectangle> Regions { get; set; }
        
        public static RawFileHeader Read(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                int version = reader.ReadInt32();

                if (version != 4)
                {
                    int metadataLength = reader.ReadInt32();
                    // A negative length, or on a seekable stream one longer than the bytes left,
                    // is refused before ReadBytes allocates for it; non-seekable streams get only
                    // the negative check.
                    if (metadataLength < 0 || (stream.CanSeek && metadataLength > stream.Length - stream.Position))
                    {
                        throw new FileFormatException("Metadata length is invalid.");
                    }
                    byte[] rawMetadata = reader.ReadBytes(metadataLength);

                    // Version 3 carries one more reserved int than the other non-4 versions.
                    if (version == 3)
                    {
                        reader.ReadInt32(); //Skip reserved space
                    }

                    reader.ReadInt32();  //Skip reserved space

                    Compatibility.ImageSequenceMetadata metadata = Compatibility.ImageSequenceMetadata.FromByteArray(rawMetadata);

                    // SamplingTime is the reciprocal of the frame rate: 50 frames per second gives
                    // 0.02.
                    return new RawFileHeader
                    {
                        Version = version,
                        FrameCount = metadata.Acquisition.NumberOfFrames,
                        SamplingTime = 1.0 / metadata.Acquisition.FrameRate,
                        ImageWidth = metadata.Image.Width,
                        ImageHeight = metadata.Image.Height,
                        BitDepth = metadata.Image.BitDepth,
                        PixelWidth = metadata.Image.PixelSize,
                        PixelHeight = metadata.Image.PixelSizeY,
                        Regions = metadata.Image.Regions.Select(r => r.ToRect()).ToArray()
                    };
                }
                else
                {
                    // The stored offset is read only to move past it; the offset getters use the
                    // fixed 512 instead.
                    int imageOffset = reader.ReadInt32();
                    int frameCount = reader.ReadInt32();
                    double samplingTime = reader.ReadDouble();
                    int imageWidth = reader.ReadInt32();
                    int imageHeight = reader.ReadInt32();
                    int bitDepth = reader.ReadInt32();
                    double pixelWidth = reader.ReadDouble();
                    double pixelHeight = reader.ReadDouble();

                    int regionCount = reader.ReadInt32();
                    // Each region takes 16 bytes, so on a seekable stream a count above the
                    // remaining bytes divided by 16 cannot be genuine and is refused before the
                    // list is allocated.
                    if (regionCount < 0 || (stream.CanSeek && regionCount > (stream.Length - stream.Position) / 16))
                    {
                        throw new FileFormatException("Region count is invalid.");
                    }
                    var regions = new List<Rect>(regionCount);
                    for (int i = 0; i < regionCount; i++)
                    {
                        int x = reader.ReadInt32();
                        int y = reader.ReadInt32();
                        int width = reader.ReadInt32();
                        int height = reader.ReadInt32();
                        regions.Add(new Rect(x, y, width, height));
                    }

                    return new RawFileHeader
                    {
                        Version = version,
                        FrameCount = frameCount,
                        SamplingTime = samplingTime,
                        ImageWidth = imageWidth,
                        ImageHeight = imageHeight,
                        BitDepth = bitDepth,
                        PixelWidth = pixelWidth,
                        PixelHeight = pixelHeight,
                        Regions = regions
                    };
                }
            }
        }

        /// <summary>
        /// Field order must match the version 4 branch of Read; Regions must be non-null and their
        /// table, 16 bytes each after 52 bytes of fields, must end by the 512-byte data offset.
        /// </summary>
        public void Write(Stream stream)
        {
            // The fields before the table take 52 bytes, so at most 28 regions fit: 52 + 28 * 16 =
            // 500, while 29 would need 516.
            if (52 + Regions.Count * 16 > _imageDataOffset)
                throw new InvalidOperationException("Too many regions for the raw file header.");

            using(var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // Always the version 4 layout, whatever version the header was read from.
                writer.Write(4);
                // The offset written is always the constant, matching what the getters below
                // assume.
                writer.Write(_imageDataOffset);
                writer.Write(FrameCount);
                writer.Write(SamplingTime);
                writer.Write(ImageWidth);
                writer.Write(ImageHeight);
                writer.Write(BitDepth);
                writer.Write(PixelWidth);
                writer.Write(PixelHeight);

                // Count first, then x, y, width and height per region, the order Read expects.
                writer.Write(Regions.Count);
                foreach (Rect r in Regions)
                {
                    writer.Write(r.X);
                    writer.Write(r.Y);
                    writer.Write(r.Width);
                    writer.Write(r.Height);
                }
            };
        }

        public int GetMaskSize() => ImageWidth * ImageHeight;

        /// <summary>
        /// Frames are stored as 16-bit samples, two bytes per pixel: a 640 x 480 frame takes 614400
        /// bytes.
        /// </summary>
        public int GetFrameSize() => ImageWidth * ImageHeight * sizeof(ushort);

        public int GetBackgroundOffset() => _imageDataOffset;

        /// <summary>
        /// The background block fills one frame's bytes from 512, so the reference begins right
        /// after it: for 100 x 100 pixels at 512 + 20000 = 20512.
        /// </summary>
        public int GetReferenceOffset() => _imageDataOffset + ImageWidth * ImageHeight * 2;   //Offset of the frame data starts here.

        /// <summary>
        /// Two 16-bit frame blocks precede the mask: for 100 x 100 pixels it begins at 512 + 2 *
        /// 20000 = 40512.
        /// </summary>
        public int GetMaskOffset() => _imageDataOffset + 2 * (ImageWidth * ImageHeight * 2); //Frame + Reference Image are offset by 1.
    }
}
