/*
 * Reads and writes uncompressed, single-sample 16-bit grayscale TIFF and BigTIFF files for image
 * sequences. ReadMetadata takes the image size from the first directory, then follows the chain of
 * directories to collect one StripOffsets value per page; ReadMultiPage seeks to each of those
 * offsets and reads one frame of width * height * 2 bytes. Writing picks BigTIFF when the
 * estimated size reaches uint.MaxValue, writes the file header, then builds one TiffDirectory per
 * frame whose Write places the pixel data straight after the directory and links to the next.
 * TagInfos fixes the type and count that each written tag must have.
 */
using System;
using System.IO;
using Zensalor.Core.Drawing;
using Rect = Zensalor.Core.Drawing.Rectangle;
using System.Threading;
using System.Collections.Generic;
using Zensalor.Core.IO.Imaging;

namespace Zensalor.Core.IO
{
    public class Tiff
    {
        /// <summary>
        /// NewSubfileType bit values; the writers mark every image as a Page.
        /// </summary>
        public enum SubFileTypes
        {
            ReducedResolution = 1,
            Page = 2,
            TransparencyMask = 4
        }

        /// <summary>
        /// Compression tag codes; ParseTags rejects any value but None when reading.
        /// </summary>
        public enum CompressionTypes {
            None = 1,
            Deflate = 8
        }

        /// <summary>
        /// TIFF field type codes stored in each tag's Type field; TiffDirectory.SetTag handles only
        /// SHORT and LONG.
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
            DOUBLE = 12
        }

        //Tiff tags which this app supports.
        public enum TagIds
        {
            //Page 34 NOTE: This tag is bitfield
            NewSubfileType = 254,         
            
            //PageDirectory 38 NOTE: This tag is deprecated. NewSubfileType should be used in its place
            SubfileType = 255,            
            
            //1N PageDirectory 39
            ImageWidth = 256,                  
            
            //1N PageDirectory 39
            ImageLength = 257,                 
            
            //1 2 Page 41
            BitsPerSample = 258,               
            
            //2 Page 42
            Compression = 259,                 
            
            //2 Page 43
            PhotometricInterpretation = 262,   
            
            //1 Page 46
            Thresholding = 263,                
            
            //1 Page 47
            CellWidth = 264,                   
            
            //1 Page 47
            CellLength = 265,                  
            
            //2 Page 47
            FillOrder = 266,                   
            
            //PageDirectory 49
            DocumentName = 269,             
            
            //PageDirectory 50
            ImageDescription = 270,       
            
            //PageDirectory 51
            Make = 271,                  
            
            //PageDirectory 51
            Model = 272,                    
            
            //1N Page 52
            StripOffsets = 273,                

            //1 Page 54
            Orientation = 274,               
            
            //2 Page 59
            SamplesPerPixel = 277,            

            //1N Page 60
            RowsPerStrip = 278,                

            //1N Page 61
            StripByteCounts = 279,              

            //1 Page 63
            MinSampleValue = 280,              

            //1 Page 64
            MaxSampleValue = 281,              

            //1 Page 65
            XResolution = 282,                 

            //1 Page 65
            YResolution = 283,                

            //2 Page 66
            PlanarConfiguration = 284,       
            
            //PageDirectory 67
            PageName = 285,    

            //1 Page 68
            XPosition = 286,                  

            //1 Page 68
            YPosition = 287,                 

            //1N Page 70
            FreeOffsets = 288,                 

            //1N Page 70
            FreeByteCounts = 289,             

            //1 Page 70
            GrayResponseUnit = 290,           

            //1N Page 71
            GrayResponseCurve = 291,          

            //1 Page 73
            Group3Options = 292,             

            //1 Page 73
            Group4Options = 293,             

            //2 Page 73
            ResolutionUnit = 296,            

            //PageDirectory 74
            PageNumber = 297,                

            //1 Page 85
            ColorResponseUnit = 300,           

            //1N Page 86
            ColorResponseCurve = 301,        

            //Software 305    ASCII string name and version of the software package(s) used to create the image.
            Software = 305,                 

            //DateTime 306    Date and time of image creation.
            DateTime = 306,                 
            
            //Page 142
            ColorMap = 320,                  
        }

        /// <summary>
        /// Type and value count per writable tag. TiffDirectory.SetTag looks the id up here, so
        /// setting a tag absent from this table throws KeyNotFoundException, and the number of
        /// values passed must equal Count; PageNumber alone takes two SHORT values.
        /// </summary>
        public static Dictionary<Tiff.TagIds, TiffTagInfo> TagInfos { get; } = new Dictionary<Tiff.TagIds, TiffTagInfo>
        {
            [Tiff.TagIds.NewSubfileType] = new TiffTagInfo(Tiff.TagTypes.LONG, 1),
            [Tiff.TagIds.ImageWidth] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.ImageLength] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.BitsPerSample] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.Compression] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.PlanarConfiguration] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.PhotometricInterpretation] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.StripOffsets] = new TiffTagInfo(Tiff.TagTypes.LONG, 1),
            [Tiff.TagIds.RowsPerStrip] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.SamplesPerPixel] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.StripByteCounts] = new TiffTagInfo(Tiff.TagTypes.LONG, 1),
            [Tiff.TagIds.XResolution] = new TiffTagInfo(Tiff.TagTypes.RATIONAL, 1),
            [Tiff.TagIds.YResolution] = new TiffTagInfo(Tiff.TagTypes.RATIONAL, 1),
            [Tiff.TagIds.ResolutionUnit] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.FillOrder] = new TiffTagInfo(Tiff.TagTypes.SHORT, 1),
            [Tiff.TagIds.PageNumber] = new TiffTagInfo(Tiff.TagTypes.SHORT, 2),
        };

        /// <summary>
        /// Read the metadata and the image offsets of a tiff file.
        /// </summary>
        /// <param name="path"></param>
        public static ImageSequenceMetadata ReadMetadata(string path, out long[] imageOffsets)
        {
            ImageSequenceMetadata result = null;

            // BinaryReader always decodes little-endian, so the byte-order check below admits only
            // files marked that way.
            using (FileStream fs = File.OpenRead(path))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                ushort byteOrderTag = reader.ReadUInt16();
                // 18761 is 0x4949, the same byte-order mark TiffFileHeader writes; any other mark
                // ends the read.
                if (byteOrderTag != 18761) // Big-Endian 
                {
                    throw new NotSupportedException("Big endian byte order not supported");
                }

                //Validate that this file is a TIFF
                ushort versionNumber = reader.ReadUInt16();

                bool isBigTiff;

                // 43 marks BigTIFF and 42 classic TIFF; any other version is refused.
                if (versionNumber == 43)
                {
                    // BigTIFF stores a 2-byte offset size and a 2-byte zero word; read together as
                    // one little-endian int they equal 8 only when the size is 8 and the zero word
                    // is intact.
                    int offsetByteSize = reader.ReadInt32();
                    if (offsetByteSize != 8)
                    {
                        throw new System.IO.FileFormatException("Invalid BigTIFF.  Offset size != 8.");
                    }
                    isBigTiff = true;
                }
                else if (versionNumber == 42)
                {
                    isBigTiff = false;
                }
                else
                {
                    throw new System.IO.FileFormatException("Unknown TIFF version. ");
                }

                List<long> offsets = new List<long>();
                if (isBigTiff)
                {
                    //For BigTIFF, the next 8 bytes hold the file offset. 
                    long fileOffset = reader.ReadInt64();
                    fs.Seek(fileOffset, SeekOrigin.Begin);
                    // BigTIFF directories begin with an 8-byte tag count, narrowed to int for
                    // ReadTags once it is known to fit.
                    ulong tagCount = reader.ReadUInt64();
                    if (tagCount > int.MaxValue)
                    {
                        throw new System.IO.FileFormatException("Invalid tag count.");
                    }
                    // BigTIFF tags are 20 bytes: 2 for the id, 2 for the type, 8 for the count and
                    // 8 for the value.
                    BigTiffTag[] tags = ReadTags<BigTiffTag>(fs, (int)tagCount, 20);
                    // Only this first directory supplies width, height and bit depth; the sizes of
                    // later pages are not read.
                    result = ParseTags(tags);
                    // At least one whole frame must fit in the file: a 1024 x 1024 image needs
                    // 2097152 bytes. The product is taken in long so it cannot overflow int.
                    if ((long)result.Image.Width * result.Image.Height * 2 > fs.Length)
                    {
                        throw new System.IO.FileFormatException("Image size exceeds file size.");
                    }

                    result.Name = Path.GetFileNameWithoutExtension(path);
                    result.DateCreated = File.GetCreationTime(path);



                    // The chain walk starts again at the first directory so that it too
                    // contributes an image offset.
                    long offset = fileOffset;
                    int imageCount = 0;
                    HashSet<long> visitedOffsets = new HashSet<long>();
                    do
                    {
                        // A directory offset seen before means the chain loops back on itself and
                        // would never reach the closing zero.
                        if (!visitedOffsets.Add(offset))
                        {
                            throw new System.IO.FileFormatException("Circular image directory chain.");
                        }
                        // Like the classic loop, each directory's own 8-byte tag count is read.
                        fs.Seek(offset, SeekOrigin.Begin);
                        tagCount = reader.ReadUInt64();
                        // The count is clamped before narrowing; ReadTags then refuses it if the
                        // tags would not fit in the rest of the file.
                        tags = ReadTags<BigTiffTag>(fs, (int)Math.Min(tagCount, int.MaxValue), 20);
                        // Each directory contributes the value of its first StripOffsets tag,
                        // which ReadMultiPage treats as the start of the whole frame.
                        offsets.Add((long)FindImageOffset(tags));
                        // A directory's tags are followed by the offset of the next one; zero ends
                        // the chain.
                        offset = reader.ReadInt64();
                        imageCount++;
                    } while (offset != 0);

                    // The frame count comes from the number of directories walked, not from any
                    // tag.
                    result.Acquisition.FrameCount = imageCount;
                }
                else
                {
                    //For TIFF, the next 4 bytes stores the offset to the IFD.
                    uint ifdOffset = reader.ReadUInt32();

                    //Move to the IFD and read the tags
                    fs.Seek(ifdOffset, SeekOrigin.Begin);
                    
                    // Classic directories start with a 2-byte tag count, and each tag takes 12
                    // bytes.
                    int tagCount = reader.ReadUInt16();
                    TiffTag[] tags = ReadTags<TiffTag>(fs, tagCount, 12);
                    result = ParseTags(tags);
                    if ((long)result.Image.Width * result.Image.Height * 2 > fs.Length)
                    {
                        throw new System.IO.FileFormatException("Image size exceeds file size.");
                    }

                    result.Name = Path.GetFileNameWithoutExtension(path);
                    result.DateCreated = File.GetCreationTime(path);


                    uint offset = ifdOffset;
                    int imageCount = 0;
                    HashSet<long> visitedOffsets = new HashSet<long>();
                    do
                    {
                        if (!visitedOffsets.Add(offset))
                        {
                            throw new System.IO.FileFormatException("Circular image directory chain.");
                        }
                        fs.Seek(offset, SeekOrigin.Begin);
                        // Each classic directory's own tag count is read.
                        tagCount = reader.ReadUInt16();
                        tags = ReadTags<TiffTag>(fs, tagCount, 12);
                        offsets.Add(FindImageOffset(tags));
                        // Classic next-directory offsets are 4 bytes wide.
                        offset = reader.ReadUInt32();
                        imageCount++;
                    } while (offset != 0);

                    result.Acquisition.FrameCount = imageCount;
                }

                // One entry per directory walked, in chain order, which is also the order
                // ReadMultiPage adds frames.
                imageOffsets = offsets.ToArray();
            }

            return result;
        }

        public static void ReadMultiPage(ImageSequence sequence, long[] offsets, string path, IProgress<double> progress, CancellationToken cancelToken)
        {
            if (offsets == null)
                throw new System.ArgumentNullException(nameof(offsets));

            // An empty offset list is refused up front rather than producing an empty sequence.
            if (offsets.Length == 0)
                throw new System.ArgumentException("offsets.Length == 0");

            // Frame size comes from the sequence the caller built from ReadMetadata's result; a
            // frame that runs past the end of the file makes ReadExactly throw.
            int bytesPerFrame = sequence.Width * sequence.Height * 2; //Image data is stored as 16-bit. 


            // One byte buffer is reused for every frame, while each frame gets its own pixel array
            // below.
            byte[] buf = new byte[bytesPerFrame];

            using (var source = File.OpenRead(path))
            {
                for (int i = 0; i < offsets.Length; i++)
                {
                    source.Seek(offsets[i], SeekOrigin.Begin);
                    source.ReadExactly(buf, 0, buf.Length);

                    ushort[] pixels = new ushort[sequence.Width * sequence.Height];
                    // BlockCopy moves the bytes unchanged into the ushort array, so on a
                    // little-endian host each pair of little-endian bytes becomes one sample.
                    System.Buffer.BlockCopy(buf, 0, pixels, 0, buf.Length);
                    // Every frame shares the sequence's bit depth, size and regions.
                    Frame frame = new Frame(pixels, sequence.BitDepth, sequence.Width, sequence.Height, sequence.Metadata.Image.Regions);

                    sequence.Add(frame);

                    // Progress is a percentage: frame 50 of 200 reports (50 * 100) / 200 = 25.
                    if (progress != null)
                        progress.Report(((i + 1) * 100) / offsets.Length);

                    // Cancellation is checked after each frame is added, so the sequence keeps the
                    // frames read so far.
                    if (cancelToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Saves all the image sequence to the stream as a multi-page TIFF.
        /// NOTE : Image data is always stored as 16-bit. 
        /// </summary>
        /// <param name="fs">Stream to write tiff images to</param>
        /// <param name="sequence"><see cref="ImageSequence"/> which holds the image data.</param>
        /// <param name="progress">Progress reporting.</param>
        /// <param name="cancelToken"></param>
        /// <remarks>
        /// For multi-page tiff file, page is the height of the image.
        /// </remarks>
        public static void Write(System.IO.Stream fs, ImageSequence sequence, IProgress<double> progress, CancellationToken cancelToken = default(CancellationToken))
        {
            // Two bytes per pixel whatever the sequence's bit depth; a 512 x 512 frame takes
            // 524288 bytes.
            int bytesPerFrame = sequence.Width * sequence.Height * 2; //Image data is stored as 16-bit. 

            // 14 is the number of tags a classic directory gets below. For 1000 frames of 524288
            // bytes the estimate is 524288000 + 8 + 174 * 1000 = 524462008, far below
            // uint.MaxValue, so classic TIFF is used; from about 8190 such frames BigTIFF is
            // chosen.
            bool isBigTiff = EstimateFileSize(14, bytesPerFrame, sequence.Count) >= uint.MaxValue;

            if (isBigTiff)
            {
                // The first directory follows the header directly; a BigTIFF header is 16 bytes,
                // hence 0x10.
                byte[] header = NativeMethods.GetStructBytes(new BigTiffFileHeader(0x10));
                fs.Write(header, 0, header.Length);
            }
            else
            {
                // The classic header is 8 bytes, so the first directory starts at 0x8.
                byte[] header = NativeMethods.GetStructBytes(new TiffFileHeader(0x8));
                fs.Write(header, 0, header.Length);
            }

            //First save the image background with regions data
            byte[] imageData = new byte[bytesPerFrame];
            // imageData is filled from the background once, before any frame is processed.
            System.Buffer.BlockCopy(sequence.Background.Pixels, 0, imageData, 0, imageData.Length);

            //Write the remaining image data.
            for (int i = 0; i < sequence.Count; i++)
            {
                Frame frame = sequence[i];
                // imageData is never reset between frames, so bytes CopyRegions does not write
                // keep the background's or an earlier frame's values.
                frame.CopyRegions(imageData);

                // A fresh directory per frame, so tags and the directory size never build up
                // across pages.
                TiffDirectory dir = isBigTiff ? new BigTiffDirectory() : new TiffDirectory();
                dir.SetTag(TagIds.NewSubfileType, (uint)SubFileTypes.Page);
                dir.SetTag(TagIds.ImageWidth, (ushort)frame.Width);
                dir.SetTag(TagIds.ImageLength, (ushort)frame.Height);
                dir.SetTag(TagIds.BitsPerSample, (ushort)16);
                dir.SetTag(TagIds.Compression, (ushort)CompressionTypes.None);
                dir.SetTag(TagIds.PhotometricInterpretation, (ushort)1);   //1 = BlackIsZero
                dir.SetTag(TagIds.FillOrder, (ushort)1);
                // Zero is a placeholder; TiffDirectory.Write replaces it with the real data
                // offset.
                dir.SetTag(TagIds.StripOffsets, 0u);
                dir.SetTag(TagIds.SamplesPerPixel, (ushort)1); //1 = Single grayscale image. 
                // The whole frame is one strip, which is why readers need only the first
                // StripOffsets value.
                dir.SetTag(TagIds.RowsPerStrip, (ushort)frame.Height);
                dir.SetTag(TagIds.StripByteCounts, (uint)bytesPerFrame);

                // The resolution tags are added only for BigTIFF, so classic directories keep the
                // 14 tags the size estimate counted.
                if (isBigTiff)
                {
                    dir.SetTag(TagIds.XResolution, 96U);
                    dir.SetTag(TagIds.YResolution, 96U);
                }

                dir.SetTag(TagIds.PlanarConfiguration, (ushort)1);
                dir.SetTag(TagIds.ResolutionUnit, (ushort)0x1);
                // SetTag packs the pair into one value, page index in the low 16 bits and page
                // total in the high 16.
                dir.SetTag(TagIds.PageNumber, (ushort)i, (ushort)sequence.Count); //Note: This ensures that images are imported in the proper order.

                // Only the last frame's directory gets a zero next offset, which is what ends
                // ReadMetadata's chain walk.
                dir.Write(fs, imageData, i == sequence.Count - 1);

                if (progress != null)
                    progress.Report(((i + 1) * 100) / ((double)sequence.Count));

                // On cancellation the method returns right after the directory just written,
                // leaving later frames unwritten.
                if (cancelToken.IsCancellationRequested)
                {
                    return; 
                }
            }
        }

        /// <summary>
        /// Writes one frame as a single-page classic TIFF with the same 16-bit layout, closing the
        /// chain since isLast is true.
        /// </summary>
        public static void Write(System.IO.Stream fs, Frame frame)
        {
            //NOTE: Image data is always stored as 16-bit. 
            byte[] imageData = new byte[frame.Width * frame.Height * 2];
            // The frame's pixels are copied as raw bytes, two per sample.
            System.Buffer.BlockCopy(frame.Pixels, 0, imageData, 0, imageData.Length);
            
            byte[] header = NativeMethods.GetStructBytes(new TiffFileHeader(0x8));
            fs.Write(header, 0, header.Length);
            TiffDirectory dir = new TiffDirectory();
            dir.SetTag(TagIds.NewSubfileType, (uint)SubFileTypes.Page);
            dir.SetTag(TagIds.ImageWidth, (ushort)frame.Width);
            dir.SetTag(TagIds.ImageLength, (ushort)frame.Height);
            dir.SetTag(TagIds.RowsPerStrip, (ushort)frame.Height); //rows for each strip; constant for all but possibly the last (typically, pick it so one strip is 8K or so)
            dir.SetTag(TagIds.StripOffsets, 0U);   //pg 52.	//The tag is updated when the directory is written.
            dir.SetTag(TagIds.StripByteCounts, (uint)imageData.Length);     // pg 61.  NOTE: 4 bytes. This could limit the max file size.
            dir.SetTag(TagIds.SamplesPerPixel, (ushort)1); //1 = Single grayscale image. 
            dir.SetTag(TagIds.BitsPerSample, (ushort)16);
            dir.SetTag(TagIds.Compression, (ushort)CompressionTypes.None); //pg41
            dir.SetTag(TagIds.PhotometricInterpretation, (ushort)1);   //1 = BlackIsZero
            dir.SetTag(TagIds.PageNumber, (ushort)1, (ushort)1);
            dir.Write(fs, imageData, true);
        }

        /// <summary>
        /// Counts below zero, or more tags than the remaining bytes can hold, are refused before
        /// the array is allocated: with 120 bytes left, 10 classic tags of 12 bytes fit but 11 do
        /// not.
        /// </summary>
        private static T[] ReadTags<T>(FileStream ms, int numberOfTags, int tagSize)
        {
            if (numberOfTags < 0 || numberOfTags > (ms.Length - ms.Position) / tagSize)
            {
                throw new System.IO.FileFormatException("Invalid tag count.");
            }

            T[] tags = new T[numberOfTags];
            for (int i = 0; i < numberOfTags; i++)
            {
                // Each tag's bytes are reinterpreted into T by NativeMethods.StructFromBytes, so
                // T's layout has to match tagSize.
                byte[] buf = new byte[tagSize];
                ms.Read(buf, 0, tagSize);
                tags[i] = NativeMethods.StructFromBytes<T>(buf);
            }

            return tags;
        }

        /// <summary>
        /// Extracts the image size and bit depth from a BigTIFF directory and rejects compressed or
        /// multi-sample images; tags it does not know are ignored.
        /// </summary>
        private static ImageSequenceMetadata ParseTags(BigTiffTag[] tags)
        {
            // Bit depth defaults to 16 when BitsPerSample is absent.
            int bitDepth = 16;
            int? width = null;
            int? height = null;

            for (int i = 0; i < tags.Length; i++)
            {
                BigTiffTag tag = tags[i];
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
                    case TagIds.Compression:
                        if ((int)tag.Value != 1)
                        {
                            throw new NotSupportedException("Compression != 1. Compressed files are not supported.");
                        }
                        break;
                    case TagIds.SamplesPerPixel:
                        if (tag.Value != 1ul)
                        {
                            throw new System.IO.FileFormatException("SamplesPerPixel != 1. Color images are not supported. ");
                        }
                        break;
                }
            }

            if (!width.HasValue)
                throw new MissingFieldException("ImageWidth tag is missing");

            if (!height.HasValue)
                throw new MissingFieldException("ImageLength tag is missing");

            // Frame buffers are sized with int, so width * height * 2 must fit: 32768 x 32768
            // gives 2147483648 and is refused, while 32768 x 32767 passes.
            if (width.Value <= 0 || height.Value <= 0 || (long)width.Value * height.Value * 2 > int.MaxValue)
                throw new System.IO.FileFormatException("Image size is invalid");

            ImageSequenceMetadata metadata = new ImageSequenceMetadata();
            metadata.Image.Width = width.Value;
            metadata.Image.Height = height.Value;
            metadata.Image.BitDepth = bitDepth;
            // The metadata gets one region covering the whole image.
            metadata.Image.Regions = new Rect[] { new Rect(0, 0, width.Value, height.Value) };
            return metadata;
        }

        /// <summary>
        /// Classic-TIFF counterpart of the BigTIFF overload, with 4-byte tag values and the same
        /// checks.
        /// </summary>
        private static ImageSequenceMetadata ParseTags(TiffTag[] tags)
        {
            int bitDepth = 16;
            int? width = null;
            int? height = null;

            for (int i = 0; i < tags.Length; i++)
            {
                TiffTag tag = tags[i];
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
                    case TagIds.Compression:
                        if (tag.Value != 1u)
                        {
                            throw new System.IO.FileFormatException("Compressed TIFF files are not supported.");
                        }
                        break;
                    case TagIds.SamplesPerPixel:
                        if (tag.Value != 1u)
                        {
                            throw new System.IO.FileFormatException("Color TIFF images are not supported. ");
                        }
                        break;
                }
            }

            if (!width.HasValue)
                throw new MissingFieldException("ImageWidth tag is missing");

            if (!height.HasValue)
                throw new MissingFieldException("ImageLength tag is missing");

            if (width.Value <= 0 || height.Value <= 0 || (long)width.Value * height.Value * 2 > int.MaxValue)
                throw new System.IO.FileFormatException("Image size is invalid");

            ImageSequenceMetadata metadata = new ImageSequenceMetadata();
            metadata.Image.Width = width.Value;
            metadata.Image.Height = height.Value;
            metadata.Image.BitDepth = bitDepth;
            metadata.Image.Regions = new Rect[] { new Rect(0, 0, width.Value, height.Value) };
            return metadata;
        }

        /// <summary>
        /// Returns the value field of the first StripOffsets tag; a directory without one throws
        /// MissingFieldException.
        /// </summary>
        private static uint FindImageOffset(TiffTag[] tags)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].Id == (int)TagIds.StripOffsets)
                    return tags[i].Value;
            }

            throw new MissingFieldException("Image offset not found");
        }

        /// <summary>
        /// BigTIFF version, whose value field is 8 bytes wide.
        /// </summary>
        private static ulong FindImageOffset(BigTiffTag[] tags)
        {
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].Id == (int)TagIds.StripOffsets)
                    return tags[i].Value;
            }

            throw new MissingFieldException("Image offset not found");
        }

        /// <summary>
        /// Estimates the classic-TIFF file size: the 8-byte header, plus per frame a directory of 6
        /// bytes and 12 per tag, plus the image bytes, whose product is taken in ulong.
        /// </summary>
        private static ulong EstimateFileSize(int nTags, int imageSize, int numberOfFrames)
        {
            int tagSize = 12;
            int headerSize = 8;
            int directorySize = 6 + tagSize * nTags;
            int overhead = headerSize + directorySize * numberOfFrames;
            return (ulong)imageSize * (ulong)numberOfFrames + (ulong)overhead;
        }
    }
}
