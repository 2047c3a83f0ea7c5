/*
 * Reads and writes uncompressed 16-bit, single-sample, little-endian TIFF and BigTIFF files that
 * hold a sequence of frames, with an XML copy of the sequence metadata stored between the file
 * header and the first image directory. ReadMetadata walks the header and the directory chain to
 * build metadata and collect each frame's strip offset. ReadMultiPage then reads pixel data at
 * those offsets. Write picks classic TIFF or BigTIFF from an estimated file size, writes the
 * header and XML, then has one directory per frame emit its tags followed directly by its pixels.
 * The Tags table supplies the field type and count that directories use to encode each tag.
 */
using Zensalor.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Zensalor.Framework.IO
{
    public class Tiff
    {
        /// <summary>
        /// Values follow the TIFF Compression tag codes; reading accepts only None and both writers
        /// emit None.
        /// </summary>
        public enum CompressionTypes
        {
            None = 1,
            Deflate = 8,
        }

        /// <summary>
        /// Bit flags of the NewSubfileType tag; both writers mark every directory as Page.
        /// </summary>
        public enum SubFileTypes
        {
            ReducedResolution = 1,
            Page = 2,
            TransparencyMask = 4,
        }

        /// <summary>
        /// Field type codes as stored in a tag entry's type field; TiffDirectory.SetTag encodes
        /// only SHORT and LONG.
        /// </summary>
        public enum TagTypes
        {
            BYTE = 1,
            ASCII = 2,
            SHORT = 3,
            LONG = 4,
            RATIONAL = 5,
            SBYTE = 6,
            UNDEFINED = 7,
            SSHORT = 8,
            SLONG = 9,
            SRATIONAL = 10,
            FLOAT = 11,
            DOUBLE = 12,
        }

        public enum TagIds
        {
            NewSubfileType = 0xFE,  // 254 ; A general indication of the kind of data contained in this subfile.
            SubfileType = 0xFF,  // 255 ; A general indication of the kind of data contained in this subfile.  Deprecated
            ImageWidth = 0x100,  // 256 ; The number of columns in the image.
            ImageLength = 0x101,  // 257 ; The number of rows in the image.
            BitsPerSample = 0x102,  // 258 ; Number of bits per component.
            Compression = 0x103,  // 259 ; In TIFF 6.0: A code indicating the compression method.
            PhotometricInterpretation = 0x106,  // 262 ; The color space of the image data.
            Thresholding = 0x107,  // 263 ; In TIFF 6.0: For black and white TIFF files that represent shades of gray, the technique used to convert from gray to black and white pixels.
            CellWidth = 0x108,  // 264 ; In TIFF 6.0: The width of the dithering or halftoning matrix used to create a dithered or halftoned bilevel file.
            CellLength = 0x109,  // 265 ; In TIFF 6.0: The length of the dithering or halftoning matrix used to create a dithered or halftoned bilevel file.
            FillOrder = 0x10A,  // 266 ; In TIFF 6.0: The logical order of bits within a byte.
            DocumentName = 0x10D,  // 269 ; The name of the document from which this image was scanned.
            ImageDescription = 0x10E,  // 270 ; A string that describes the subject of the image.
            Make = 0x10F,  // 271 ; The scanner manufacturer.
            Model = 0x110,  // 272 ; The scanner model name or number.
            StripOffsets = 0x111,  // 273 ; For each strip, the byte offset of that strip.
            Orientation = 0x112,  // 274 ; The orientation of the image with respect to the rows and columns.
            SamplesPerPixel = 0x115,  // 277 ; The number of components per pixel.
            RowsPerStrip = 0x116,  // 278 ; The number of rows per strip.
            StripByteCounts = 0x117,  // 279 ; For each strip, the number of bytes in the strip after compression.
            MinSampleValue = 0x118,  // 280 ; In TIFF 4.0: The minimum component value used.
            MaxSampleValue = 0x119,  // 281 ; In TIFF 4.0: The maximum component value used.
            XResolution = 0x11A,  // 282 ; The number of pixels per ResolutionUnit in the ImageWidth direction.
            YResolution = 0x11B,  // 283 ; The number of pixels per ResolutionUnit in the ImageLength direction.
            PlanarConfiguration = 0x11C,  // 284 ; How the components of each pixel are stored.
            PageName = 0x11D,  // 285 ; The name of the page from which this image was scanned.
            XPosition = 0x11E,  // 286 ; X position of the image.
            YPosition = 0x11F,  // 287 ; Y position of the image.
            FreeOffsets = 0x120,  // 288 ; For each string of contiguous unused bytes in a TIFF file, the byte offset of the string.
            FreeByteCounts = 0x121,  // 289 ; For each string of contiguous unused bytes in a TIFF file, the number of bytes in the string.
            GrayResponseUnit = 0x122,  // 290 ; The precision of the information contained in the GrayResponseCurve.
            GrayResponseCurve = 0x123,  // 291 ; For grayscale data, the optical density of each possible pixel value.
            Group3Options = 0x124,  // 292
            Group4Options = 0x125,  // 293
            ResolutionUnit = 0x128,  // 296 ; The unit of measurement for XResolution and YResolution.
            PageNumber = 0x129,  // 297 ; The page number of the page from which this image was scanned.
            ColorResponseUnit = 0x12C,  // 300
            ColorResponseCurve = 0x12D,  // 301
            Software = 0x131,  // 305 ; Name and version number of the software package(s) used to create the image.
            DateTime = 0x132,  // 306 ; Date and time of image creation.
            ColorMap = 0x140,  // 320 ; In TIFF 6.0: Description of a map from palette image indices to RGB values.
        }

        /// <summary>
        /// Returns null when the id has no entry in Tags, because TryGetValue leaves the out value
        /// at its default.
        /// </summary>
        public static TiffTagInfo GetTagInfo(TagIds id)
        {
            Tags.TryGetValue(id, out TiffTagInfo info);
            return info;
        }

        /// <summary>
        /// Field type and value count for each tag the writers emit; TiffDirectory.SetTag reads
        /// these to decide how the supplied values are packed, and PageNumber is the only entry
        /// with two values.
        /// </summary>
        public static Dictionary<TagIds, TiffTagInfo> Tags { get; } = new Dictionary<TagIds, TiffTagInfo>
        {
            { TagIds.NewSubfileType, new TiffTagInfo(TagTypes.LONG, 1) },
            { TagIds.ImageWidth, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.ImageLength, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.BitsPerSample, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.Compression, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.PlanarConfiguration, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.PhotometricInterpretation, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.StripOffsets, new TiffTagInfo(TagTypes.LONG, 1) },
            { TagIds.RowsPerStrip, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.SamplesPerPixel, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.StripByteCounts, new TiffTagInfo(TagTypes.LONG, 1) },
            { TagIds.XResolution, new TiffTagInfo(TagTypes.RATIONAL, 1) },
            { TagIds.YResolution, new TiffTagInfo(TagTypes.RATIONAL, 1) },
            { TagIds.ResolutionUnit, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.FillOrder, new TiffTagInfo(TagTypes.SHORT, 1) },
            { TagIds.PageNumber, new TiffTagInfo(TagTypes.SHORT, 2) },
        };

        public Tiff()
        {

        }

        /// <summary>
        /// Parses the header and every image directory. Returns metadata built from the first
        /// directory's tags, or from the XML stored before the first directory when that XML is
        /// present and deserializes; foundXml reports which one. imageOffsets receives one strip
        /// offset per directory, in chain order.
        /// </summary>
        public ImageSequenceMetadata ReadMetadata(string path, out bool foundXml, out long[] imageOffsets)
        {
            ImageSequenceMetadata metadata;
            using (var fs = File.OpenRead(path))
            {
                var buffer = new byte[2];
                fs.Read(buffer, 0, 2);
                // 0x4949 is the TIFF 'II' little-endian marker; anything else, including the
                // big-endian 'MM' marker, is rejected.
                if (BitConverter.ToUInt16(buffer, 0) != 0x4949)
                {
                    throw new NotSupportedException("Big endian byte order not supported");
                }
                fs.Read(buffer, 0, 2);
                var tiffVersion = BitConverter.ToUInt16(buffer, 0);
                bool isBig;
                // 42 marks classic TIFF with 4-byte offsets, and 43 marks BigTIFF with 8-byte
                // offsets.
                if (tiffVersion == 43)
                {
                    var offsetSize = new byte[4];
                    // BigTIFF follows the version with a 2-byte offset size and a 2-byte reserved
                    // field; only the first byte is checked against 8.
                    fs.Read(offsetSize, 0, 4);
                    if (offsetSize[0] != 8)
                    {
                        throw new FileFormatException("Invalid BigTIFF.  Offset size != 8.");
                    }
                    isBig = true;
                }
                else if (tiffVersion == 42)
                {
                    isBig = false;
                }
                else
                {
                    throw new FileFormatException("Unknown TIFF version. ");
                }

                var imgOffsets = new List<long>();
                int xmlOffset;
                int xmlOffsetFromBeginning;

                if (isBig)
                {
                    var offsetBuffer = new byte[8];
                    fs.Read(offsetBuffer, 0, 8);
                    long firstOffset = BitConverter.ToInt64(offsetBuffer, 0);
                    // Any XML fills the gap between the 16-byte BigTIFF header and the first
                    // directory, so its length is the first offset minus 16.
                    xmlOffset = (int)(firstOffset - 16);
                    xmlOffsetFromBeginning = 16;
                    fs.Seek(firstOffset, SeekOrigin.Begin);
                    var tagCountBuffer = new byte[8];
                    fs.Read(tagCountBuffer, 0, 8);
                    var numTags = BitConverter.ToUInt64(tagCountBuffer, 0);
                    // BigTIFF directories start with an 8-byte tag count and hold 20-byte tag
                    // entries.
                    var tags = ReadTags<BigTiffTag>(fs, (int)numTags, 20);
                    // Only the first directory's tags set image size and format; the loop below
                    // reads each directory only for its strip offset and next-directory link.
                    metadata = ParseTags(tags);
                    metadata.Name = Path.GetFileNameWithoutExtension(path);
                    metadata.DateCreated = File.GetCreationTime(path);

                    var nextOffsetBuffer = new byte[8];
                    long offset = firstOffset;
                    int numFrames = 0;
                    // Records each directory offset, so a chain that points back to a visited
                    // directory throws instead of looping forever.
                    var visitedOffsets = new HashSet<long>();
                    do
                    {
                        if (!visitedOffsets.Add(offset))
                        {
                            throw new FileFormatException("Invalid TIFF.  Image directory chain contains a loop.");
                        }
                        // Skips the 8-byte tag count; the next-directory offset is read straight
                        // after the tags, so the stream must be left at the end of the tag
                        // entries.
                        fs.Seek(offset + 8, SeekOrigin.Begin);
                        tags = ReadTags<BigTiffTag>(fs, (int)numTags, 20);
                        imgOffsets.Add((long)FindImageOffset(tags));
                        fs.Read(nextOffsetBuffer, 0, 8);
                        offset = BitConverter.ToInt64(nextOffsetBuffer, 0);
                        numFrames++;
                    }
                    while (offset != 0);
                    metadata.Acquisition.NumberOfFrames = numFrames;
                }
                else
                {
                    var offsetBuffer = new byte[4];
                    fs.Read(offsetBuffer, 0, 4);
                    uint firstOffset = BitConverter.ToUInt32(offsetBuffer, 0);
                    // Example: a first directory at 1008 means 1000 bytes of XML starting right
                    // after the 8-byte header.
                    xmlOffset = (int)firstOffset - 8;
                    xmlOffsetFromBeginning = 8;
                    fs.Seek(firstOffset, SeekOrigin.Begin);

                    var tagCountBuffer = new byte[2];
                    fs.Read(tagCountBuffer, 0, 2);

                    var numTags = BitConverter.ToUInt16(tagCountBuffer, 0);

                    // Classic directories start with a 2-byte tag count and hold 12-byte tag
                    // entries.
                    var tags = ReadTags<TiffTag>(fs, numTags, 12);
                    metadata = ParseTags(tags);
                    metadata.Name = Path.GetFileNameWithoutExtension(path);
                    metadata.DateCreated = File.GetCreationTime(path);
                    var nextOffsetBuffer = new byte[4];
                    uint offset = firstOffset;
                    int numFrames = 0;
                    var visitedOffsets = new HashSet<uint>();
                    do
                    {
                        if (!visitedOffsets.Add(offset))
                        {
                            throw new FileFormatException("Invalid TIFF.  Image directory chain contains a loop.");
                        }
                        // Skips the 2-byte tag count so the read starts at the first tag entry.
                        fs.Seek(offset + 2, SeekOrigin.Begin);
                        tags = ReadTags<TiffTag>(fs, numTags, 12);
                        imgOffsets.Add(FindImageOffset(tags));
                        fs.Read(nextOffsetBuffer, 0, 4);
                        // A next-directory offset of zero ends the chain, so a file with a single
                        // directory yields one frame.
                        offset = BitConverter.ToUInt32(nextOffsetBuffer, 0);
                        numFrames++;
                    }
                    while (offset != 0);
                    metadata.Acquisition.NumberOfFrames = numFrames;
                }
                // A zero gap means the first directory follows the header directly, as in a file
                // from Write(Frame), so no XML is looked for.
                if (xmlOffset > 0)
                {
                    fs.Seek(xmlOffsetFromBeginning, SeekOrigin.Begin);
                    try
                    {
                        // The size check sits inside the try, so a gap over 1,000,000 bytes ends
                        // in the catch just like unreadable XML.
                        var xmlBuffer = new byte[xmlOffset];
                        if (xmlOffset > 1000000) //don't allow more than 1 MB for xml metadata
                        {
                            throw new FileFormatException();
                        }

                        fs.Read(xmlBuffer, 0, xmlOffset);
                        string xml = System.Text.Encoding.UTF8.GetString(xmlBuffer);
                        var ser = new XmlSerializer(typeof(ImageSequenceMetadata));
                        using (TextReader tr = new StringReader(xml))
                        {
                            // On success the deserialized object replaces the tag-derived metadata
                            // entirely, including the Name, DateCreated and NumberOfFrames set
                            // above.
                            metadata = (ImageSequenceMetadata)ser.Deserialize(tr);
                        }
                        foundXml = true;
                    }
                    catch
                    {
                        // Any failure keeps the tag-derived metadata and reports that no XML was
                        // found.
                        foundXml = false;
                    }
                }
                else
                {
                    foundXml = false;
                }
                imageOffsets = imgOffsets.ToArray();
            }
            return metadata;
        }

        /// <summary>
        /// Reads one frame per offset into sequence, each as a raw block of Width times Height
        /// 16-bit samples, using the sequence's own dimensions and bit depth.
        /// </summary>
        public void ReadMultiPage(ImageSequence sequence, long[] offsets, string path, IProgress<double> progress, CancellationToken cancelToken)
        {
            if (offsets == null)
            {
                throw new System.ArgumentNullException();
            }
            if (offsets.Length == 0)
            {
                throw new System.ArgumentException();
            }

            // One byte buffer is reused for every frame, while a fresh ushort array is created for
            // each frame and handed to its Frame.
            var buffer = new byte[sequence.Width * sequence.Height * 2];
            using (var fs = File.OpenRead(path))
            {
                for (int i = 0; i < offsets.Length; i++)
                {
                    fs.Seek(offsets[i], SeekOrigin.Begin);
                    fs.Read(buffer, 0, buffer.Length);
                    var bits = new ushort[sequence.Width * sequence.Height];
                    // BlockCopy moves the bytes unchanged, so each sample takes the host's byte
                    // order.
                    Buffer.BlockCopy(buffer, 0, bits, 0, buffer.Length);
                    sequence.Add(new Frame(bits, sequence.BitDepth, sequence.Width, sequence.Height));
                    // Integer division gives whole percentages: with 3 offsets the reports are 33,
                    // 66 and 100.
                    progress?.Report((i + 1) * 100 / offsets.Length);
                    // Cancellation is checked only after a frame is added, so the first frame is
                    // always read and the partial sequence is returned to the caller.
                    if (cancelToken.IsCancellationRequested)
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the whole sequence as one multi-page file: the header, the XML metadata, then for
        /// each frame a directory immediately followed by its pixels.
        /// </summary>
        public void Write(ImageSequence sequence, string path, IProgress<ProgressInfo> progress, CancellationToken cancelToken)
        {
            #region Xml serialziation of metadata
            var metadataSerializer = new XmlSerializer(typeof(ImageSequenceMetadata));
            byte[] metadataBytes;
            using (var memStream = new MemoryStream())
            {
                // The XML bytes are written verbatim after the header, and their length sets the
                // first directory offset below.
                metadataSerializer.Serialize(memStream, sequence.Metadata);
                metadataBytes = memStream.ToArray();
            }
            #endregion

            // Bytes per frame, at 2 bytes per 16-bit sample.
            var imageBytes = sequence.Width * sequence.Height * 2;
            // Switches to BigTIFF once the estimate reaches 2^32 bytes, the reach of classic
            // 4-byte offsets. Example: 512x512 frames are 524,288 bytes each, so 8,192 frames
            // alone reach 4,294,967,296 and force BigTIFF.
            bool isBigTiff = EstimateFileSize(14, imageBytes, sequence.FrameCount, metadataBytes.Length) >= 4294967296UL;

            using (var fileStream = File.Create(path))
            {
                if (isBigTiff)
                {
                    // The first directory goes right after the 16-byte header and the XML;
                    // ReadMetadata recovers the XML length from this offset.
                    ulong firstDirectoryOffset = 16 + (ulong)metadataBytes.Length;
                    var headerBytes = NativeMethods.GetStructBytes(new BigTiffFileHeader(firstDirectoryOffset));
                    fileStream.Write(headerBytes, 0, headerBytes.Length);
                }
                else
                {
                    // Same layout for classic TIFF, with an 8-byte header.
                    int firstDirectoryOffset = 8 + metadataBytes.Length;
                    var headerBytes = NativeMethods.GetStructBytes(new TiffFileHeader(firstDirectoryOffset));
                    fileStream.Write(headerBytes, 0, headerBytes.Length);
                }

                fileStream.Write(metadataBytes, 0, metadataBytes.Length);
                // The buffer starts as the background image and is not reset between frames; each
                // frame's CopyRegions receives whatever the earlier frames left in it.
                var imageData = new byte[imageBytes];
                Buffer.BlockCopy(sequence.Background.Pixels, 0, imageData, 0, imageData.Length);

                for (int i = 0; i < sequence.FrameCount; i++)
                {
                    var frame = sequence[i];
                    frame.CopyRegions(imageData);

                    TiffDirectory directory;
                    if (isBigTiff)
                        directory = new BigTiffDirectory();
                    else
                        directory = new TiffDirectory();

                    // Values must be boxed as exactly uint or ushort, matching the LONG or SHORT
                    // type in Tags, because SetTag unboxes them with those casts.
                    directory.SetTag(TagIds.NewSubfileType, (uint)SubFileTypes.Page);
                    directory.SetTag(TagIds.ImageWidth, (ushort)frame.Width);
                    directory.SetTag(TagIds.ImageLength, (ushort)frame.Height);
                    directory.SetTag(TagIds.BitsPerSample, (ushort)16);
                    directory.SetTag(TagIds.Compression, (ushort)CompressionTypes.None);
                    directory.SetTag(TagIds.PhotometricInterpretation, (ushort)1);
                    directory.SetTag(TagIds.FillOrder, (ushort)1);
                    // Placeholder value; TiffDirectory.Write replaces it with the position of the
                    // pixels that follow the directory.
                    directory.SetTag(TagIds.StripOffsets, (uint)0);   //needed to shut up the TIFF validation tool
                    directory.SetTag(TagIds.SamplesPerPixel, (ushort)1);
                    // One strip holds the whole frame, so StripOffsets and StripByteCounts each
                    // need a single value.
                    directory.SetTag(TagIds.RowsPerStrip, (ushort)frame.Height);
                    directory.SetTag(TagIds.StripByteCounts, (uint)imageBytes);
                    if (isBigTiff)
                    {
                        directory.SetTag(TagIds.XResolution, (uint)96);
                        directory.SetTag(TagIds.YResolution, (uint)96);
                    }
                    directory.SetTag(TagIds.PlanarConfiguration, (ushort)1);
                    directory.SetTag(TagIds.ResolutionUnit, (ushort)1);//NONE
                    // The zero-based page index is stored together with the total page count.
                    directory.SetTag(TagIds.PageNumber, (ushort)i, (ushort)sequence.FrameCount);
                    // On cancellation the current directory is written with a zero next-offset, so
                    // the chain of frames written so far still ends properly.
                    var isLast = cancelToken.IsCancellationRequested || i == sequence.FrameCount - 1;
                    directory.Write(fileStream, imageData, isLast);
                    if (progress != null)
                    {
                        progress.Report(new ProgressInfo(((i + 1) * 100d / sequence.FrameCount), 0));
                    }
                    if (isLast)
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one frame as a classic TIFF with no XML, so the directory sits at offset 8 and
        /// ReadMetadata finds a zero-length gap.
        /// </summary>
        public void Write(Frame frame, string path)
        {
            var imageData = new byte[frame.Width * frame.Height * 2];
            Buffer.BlockCopy(frame.Pixels, 0, imageData, 0, imageData.Length);

            using (var fileStream = File.Create(path))
            {
                var headerBytes = NativeMethods.GetStructBytes(new TiffFileHeader(8));
                fileStream.Write(headerBytes, 0, headerBytes.Length);

                var directory = new TiffDirectory();
                directory.SetTag(TagIds.NewSubfileType, (uint)SubFileTypes.Page);
                directory.SetTag(TagIds.ImageWidth, (ushort)frame.Width);
                directory.SetTag(TagIds.ImageLength, (ushort)frame.Height);
                directory.SetTag(TagIds.RowsPerStrip, (ushort)frame.Height);
                directory.SetTag(TagIds.StripOffsets, (uint)0);
                directory.SetTag(TagIds.StripByteCounts, (uint)imageData.Length);
                directory.SetTag(TagIds.SamplesPerPixel, (ushort)1);
                directory.SetTag(TagIds.BitsPerSample, (ushort)16);
                directory.SetTag(TagIds.Compression, (ushort)CompressionTypes.None);
                directory.SetTag(TagIds.PhotometricInterpretation, (ushort)1);
                // A single-image file is stored as page 1 of 1.
                directory.SetTag(TagIds.PageNumber, (ushort)1, (ushort)1);
                directory.Write(fileStream, imageData, true);
            }
        }

        /// <summary>
        /// Reads numberOfTags fixed-size entries from the current position and converts each buffer
        /// to T with NativeMethods.StructFromBytes, leaving the stream just past the last entry.
        /// </summary>
        private T[] ReadTags<T>(FileStream ms, int numberOfTags, int tagSize)
        {
            var tags = new T[numberOfTags];
            for (int i = 0; i < numberOfTags; i++)
            {
                var buffer = new byte[tagSize];
                ms.Read(buffer, 0, tagSize);
                tags[i] = NativeMethods.StructFromBytes<T>(buffer);
            }

            return tags;
        }

        /// <summary>
        /// Collects width, height and bit depth from BigTIFF tags, rejects compressed or
        /// multi-sample images, and ignores all other tags. Returns metadata with one region
        /// covering the whole image.
        /// </summary>
        private ImageSequenceMetadata ParseTags(BigTiffTag[] tags)
        {
            int? bitDepth = null;
            int? width = null;
            int? height = null;
            int? rowsPerStrip = null;
            //this is a somewhat blunt instrument...could vary quite a bit between TIFF files
            for (int i = 0; i < tags.Length; i++)
            {
                var tag = tags[i];
                // Ids that are not named in TagIds simply match no case.
                switch ((TagIds)tag.Id)
                {
                    case TagIds.BitsPerSample:
                        // A single value is stored in the entry's value field itself, so it is
                        // read directly.
                        bitDepth = (int)tag.Value;
                        break;
                    case TagIds.ImageWidth:
                        width = (int)tag.Value;
                        break;
                    case TagIds.ImageLength:
                        height = (int)tag.Value;
                        break;
                    case TagIds.RowsPerStrip:
                        rowsPerStrip = (int)tag.Value;
                        break;
                    case TagIds.Compression:
                        if ((int)tag.Value != (int)CompressionTypes.None)
                        {
                            throw new NotSupportedException("Compression != 1. Compressed files are not supported.");
                        }
                        break;
                    case TagIds.SamplesPerPixel:
                        if (tag.Value != 1)
                        {
                            throw new FileFormatException("SamplesPerPixel != 1. Color images are not supported. ");
                        }
                        break;
                }
            }
            ValidateTags(width, height, rowsPerStrip, bitDepth);
            return new ImageSequenceMetadata
            {
                Image = { Width = width.Value, Height = height.Value, BitDepth = bitDepth.Value, Regions = { new ImageROI(0, 0, width.Value, height.Value) } }
            };
        }

        /// <summary>
        /// Same as the BigTIFF overload, but for classic 12-byte tag entries.
        /// </summary>
        private ImageSequenceMetadata ParseTags(TiffTag[] tags)
        {
            int? bitDepth = null;
            int? width = null;
            int? height = null;
            int? rowsPerStrip = null;
            //this is a somewhat blunt instrument...could vary quite a bit between TIFF files
            for (int i = 0; i < tags.Length; i++)
            {
                var tag = tags[i];
                switch ((TagIds)tag.Id)
                {
                    case TagIds.BitsPerSample:
                        bitDepth = (int)tag.Value;
                        break;
                    case TagIds.ImageWidth:
                        width = (int)tag.Value;
                        break;
                    case TagIds.ImageLength:
                        height = (int)tag.Value;
                        break;
                    case TagIds.RowsPerStrip:
                        rowsPerStrip = (int)tag.Value;
                        break;
                    case TagIds.Compression:
                        if (tag.Value != (int)CompressionTypes.None)
                        {
                            throw new NotSupportedException("Compression != 1. Compressed files are not supported.");
                        }
                        break;
                    case TagIds.SamplesPerPixel:
                        if (tag.Value != 1)
                        {
                            throw new FileFormatException("SamplesPerPixel != 1. Color images are not supported. ");
                        }
                        break;
                }
            }
            ValidateTags(width, height, rowsPerStrip, bitDepth);
            return new ImageSequenceMetadata
            {
                Image = { Width = width.Value, Height = height.Value, BitDepth = bitDepth.Value, Regions = { new ImageROI(0, 0, width.Value, height.Value) } },

            };
        }

        /// <summary>
        /// Throws MissingFieldException for an absent width, height or bit depth, and
        /// FileFormatException for a zero or negative size.
        /// </summary>
        private void ValidateTags(int? width, int? height, int? rowsPerStrip, int? bitDepth)
        {
            //check for required values
            if (!width.HasValue)
                throw new MissingFieldException("ImageWidth tag is missing");
            if (!height.HasValue)
                throw new MissingFieldException("ImageLength tag is missing");
            if (!bitDepth.HasValue)
                throw new MissingFieldException("BitsPerSample tag is missing");
            if (width.Value <= 0 || height.Value <= 0)
                throw new FileFormatException("Image size is invalid");
        }

        /// <summary>
        /// Returns the value of the first StripOffsets entry, which for a one-strip image is the
        /// pixel data offset; a directory without this tag throws.
        /// </summary>
        private uint FindImageOffset(TiffTag[] tags)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].Id == (ushort)TagIds.StripOffsets)
                    return tags[i].Value;
            }

            throw new MissingFieldException("Image offset not found");
        }

        private ulong FindImageOffset(BigTiffTag[] tags)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].Id == (ushort)TagIds.StripOffsets)
                    return tags[i].Value;
            }

            throw new MissingFieldException("Image offset not found");
        }

        /// <summary>
        /// Approximates the classic TIFF file size from the header, the XML, one directory per
        /// frame and the pixel bytes. Example: 14 tags give 2 + 4 + 12 * 14 = 174 bytes per
        /// directory, so 10 frames of 524,288 bytes with 1,000 bytes of XML give 5,242,880 + 8 +
        /// 1,000 + 1,740 = 5,245,628.
        /// </summary>
        private ulong EstimateFileSize(int nTags, int imageSize, int numberOfFrames, int xmlSize)
        {
            var TIFF_TAG_SIZE = 2 + 2 + 4 + 4;  //id, type, count, val/offset
            var TIFF_HEADER_SIZE = 8;
            var DIRECTORY_SIZE = 2 + 4 + (TIFF_TAG_SIZE * nTags);
            var HEADERS_SIZE = TIFF_HEADER_SIZE + xmlSize + DIRECTORY_SIZE * numberOfFrames;  //this estimate will be a bit off for BigTIFF, but close enough

            // Frame bytes are multiplied as ulong so that large sequences do not overflow int.
            return (ulong)imageSize * (ulong)numberOfFrames + (ulong)HEADERS_SIZE;
        }
    }
}
