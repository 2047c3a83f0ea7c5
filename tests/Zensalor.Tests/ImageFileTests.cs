/*
 * Tests that write sequences through the TIFF, GSD and RAW writers, or as hand-built bytes, and
 * read them back through ImageSequenceReader.Create. They compare frames, metadata, sidecar files,
 * embedded analog channels and ROI shape files with what was written, and check that malformed
 * files are refused. WriteAndOpen always reopens the file by its path, so the reader type comes
 * from the file and not from the format argument. Most expectations follow TestData.Sequence: a
 * 6x4 image whose pixel i in frame f holds 1000 + 100f + i in columns 2 to 5.
 */
using System.Globalization;
using System.Text;
using Zensalor.Core;
using Zensalor.Core.Analysis;
using Zensalor.Core.Drawing;
using Zensalor.Core.IO;
using Zensalor.Core.IO.Imaging;
using Zensalor.Core.IO.RAW;

namespace Zensalor.Tests;

public class ImageFileTests
{
    /// <summary>
    /// Writes with the writer for the format, then reopens by path, so the reader type is chosen by
    /// ImageSequenceReader.Create from the file itself.
    /// </summary>
    private static ImageSequenceReader WriteAndOpen(TempFolder folder, ImageFormats format, string name,
        ImageSequence sequence, params Waveform[] waveforms)
    {
        var path = folder.File(name);
        ImageSequenceWriter.Create(format, new FileSystem()).Write(path, sequence, waveforms, null);
        return ImageSequenceReader.Create(path);
    }

    /// <summary>
    /// Fills a new buffer with count samples of pixel (x, y), starting at frame 0. The last two
    /// arguments are passed as null and default.
    /// </summary>
    private static double[] PixelSignal(ImageSequenceReader reader, int x, int y, int count)
    {
        var buffer = new double[count];
        reader.GetPixelSignal(x, y, 0, count, buffer, null, default);
        return buffer;
    }

    [Fact]
    public void TiffSequenceAndSidecarReadBack()
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence(bitDepth: 16);
        var reader = WriteAndOpen(folder, ImageFormats.TIFF, "a.tif", sequence);

        Assert.IsType<TiffReader>(reader);
        // The TIFF writer also leaves a JSON sidecar with the same base name.
        Assert.True(File.Exists(folder.File("a.json")));
        var read = reader.Open(null, default);
        Assert.Equal((TestData.Width, TestData.Height, 16), (read.Width, read.Height, read.BitDepth));
        Assert.Equal([TestData.Region], read.Metadata.Image.Regions);
        TestData.AssertSameFrames(sequence.ToList(), read.ToList());
        Assert.Equal(sequence[2].Pixels, reader.GetFrame(2).Pixels);
        // Pixel (3, 0) has index 3, which is inside the region, so frames 0 to 2 hold 1003, 1103
        // and 1203.
        Assert.Equal([1003.0, 1103, 1203], PixelSignal(reader, 3, 0, 3));

        var single = folder.File("single.tif");
        new TiffWriter(new FileSystem()).Save(single, sequence[1]);
        Assert.Equal(sequence[1].Pixels, ImageSequenceReader.Create(single).GetFrame(0).Pixels);

        // 65537 single-pixel pages is more than a 16-bit page number can count, so the frame count
        // must come from walking the directories.
        var pages = ImageSequence.New(1, 1);
        pages.AddRange(Enumerable.Range(0, 65537).Select(i => new Frame([(ushort)i], 16, 1, 1)));
        using (var stream = File.Create(folder.File("pages.tif")))
            Tiff.Write(stream, pages, null);
        var pagesReader = ImageSequenceReader.Create(folder.File("pages.tif"));
        Assert.Equal(65537, pagesReader.Metadata.Acquisition.FrameCount);
        // The last page was built from (ushort)65536, which wraps to 0.
        Assert.Equal([(ushort)0], pagesReader.GetFrame(65536).Pixels);
    }

    [Fact]
    public void BigTiffDirectoriesReadBack()
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence(bitDepth: 16);
        var path = folder.File("big.tif");
        using (var stream = File.Create(path))
        {
            // The header points to the first directory at offset 0x10.
            stream.Write(NativeMethods.GetStructBytes(new BigTiffFileHeader(0x10)));
            for (ushort i = 0; i < sequence.Count; i++)
            {
                var dir = new BigTiffDirectory();
                dir.SetTag(Tiff.TagIds.ImageWidth, (ushort)TestData.Width);
                dir.SetTag(Tiff.TagIds.ImageLength, (ushort)TestData.Height);
                dir.SetTag(Tiff.TagIds.BitsPerSample, (ushort)16);
                dir.SetTag(Tiff.TagIds.Compression, (ushort)Tiff.CompressionTypes.None);
                dir.SetTag(Tiff.TagIds.StripOffsets, 0u);
                dir.SetTag(Tiff.TagIds.SamplesPerPixel, (ushort)1);
                dir.SetTag(Tiff.TagIds.XResolution, 96U);
                // From the second directory on, a YResolution tag is added, so the directories do
                // not all carry the same tag set.
                if (i > 0)
                    dir.SetTag(Tiff.TagIds.YResolution, 96U);
                dir.SetTag(Tiff.TagIds.PageNumber, i, (ushort)sequence.Count);
                var bytes = new byte[sequence[i].Size];
                Buffer.BlockCopy(sequence[i].Pixels, 0, bytes, 0, bytes.Length);
                // The last argument is true only for the final directory.
                dir.Write(stream, bytes, i == sequence.Count - 1);
            }
        }

        var reader = ImageSequenceReader.Create(path);
        Assert.Equal(3, reader.Metadata.Acquisition.FrameCount);
        TestData.AssertSameFrames(sequence.ToList(), reader.Open(null, default).ToList());
    }

    /// <summary>
    /// The samples cycle through -1, 0, 1. Sampling every 0.001/20 s gives 20 samples per 1 ms
    /// frame, so 60 samples span the three frames.
    /// </summary>
    private static Waveform Analog(int samples) =>
        new("analog", Enumerable.Range(0, samples).Select(i => (double)(i % 3 - 1)).ToArray(), 0, 0.001 / 20, new Range<double>(-1, 1));

    /// <summary>
    /// Expected stored points are inverted and scaled to 0..16383. Sample -1 becomes 16383, sample
    /// 0 becomes 8191.5 truncated to 8191, and sample 1 becomes 0.
    /// </summary>
    private static ushort[] AnalogPoints(int samples) =>
        Enumerable.Range(0, samples).Select(i => (ushort)((-(i % 3 - 1) + 1.0) * 16383.0 / 2.0)).ToArray();

    [Fact]
    public void GsdSequenceWithAnalogChannelReadsBack()
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence(bitDepth: 12);
        var reader = WriteAndOpen(folder, ImageFormats.GSD, "a.gsd", sequence, Analog(60));

        Assert.IsType<GSDReader>(reader);
        Assert.Equal(12, reader.Metadata.Image.BitDepth);
        Assert.True(File.Exists(folder.File("a.gsh")) && File.Exists(folder.File("a.json")));
        TestData.AssertSameFrames(sequence.ToList(), reader.Open(null, default).ToList());
        Assert.Equal(sequence[1].Pixels, reader.GetFrame(1).Pixels);
        Assert.Equal(sequence.ReferenceFrame.Pixels, reader.GetBackground().Pixels);
        Assert.Equal([1003.0, 1103, 1203], PixelSignal(reader, 3, 0, 3));
        Assert.Equal(AnalogPoints(60), Assert.Single(reader.GetEmbeddedSignals()).Points);

        // A 30-sample waveform reads back as its 30 points followed by 30 zeros, which is the
        // length of the 60-sample case.
        var shortWave = WriteAndOpen(folder, ImageFormats.GSD, "short.gsd", sequence, Analog(30));
        Assert.Equal([.. AnalogPoints(30), .. new ushort[30]], Assert.Single(shortWave.GetEmbeddedSignals()).Points);
    }

    [Fact]
    public void GsdWithoutSidecarReadsItsOwnHeader()
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence(bitDepth: 16);
        sequence.DateCreated = new DateTime(2021, 3, 4, 5, 6, 7);
        // Writing under de-DE, which uses a comma as its decimal separator, shows any
        // culture-dependent formatting in the header. The finally block restores the caller's
        // culture even if the write throws.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            WriteAndOpen(folder, ImageFormats.GSD, "a.gsd", sequence, Analog(60));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // Writing leaves the sequence's own bit depth and signal channel count as they were.
        Assert.Equal((16, 0), (sequence.BitDepth, sequence.Metadata.Signals.NumberOfChannels));
        // The sidecar-based metadata is read before a.json is deleted, to compare against the
        // header-only read.
        var withSidecar = ImageSequenceReader.Create(folder.File("a.gsd")).Metadata;
        File.Delete(folder.File("a.json"));

        var reader = ImageSequenceReader.Create(folder.File("a.gsd"));
        Assert.Equal((TestData.Width, TestData.Height, 14, 3), (reader.Metadata.Image.Width,
            reader.Metadata.Image.Height, reader.Metadata.Image.BitDepth, reader.Metadata.Acquisition.FrameCount));
        Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), reader.Metadata.DateCreated);
        Assert.Equal((withSidecar.Image.BitDepth, withSidecar.Signals), (reader.Metadata.Image.BitDepth, reader.Metadata.Signals));
        TestData.AssertSameFrames(sequence.Select(f => f.ShiftBits(14)).ToList(), reader.Open(null, default).ToList());
        var signal = Assert.Single(reader.GetEmbeddedSignals());
        Assert.Equal(AnalogPoints(60), signal.Points);
        Assert.Equal(0.001 / 20, signal.SamplingTime, 9);

        // Shown 4 of the 6 stored columns, skipping the first 2.
        using (var file = File.OpenWrite(folder.File("a.gsd")))
        {
            // Writes 2 as a short at header offset 256 + 4 and 4 at 256 + 8.
            file.Seek(256 + 4, SeekOrigin.Begin);
            file.Write(BitConverter.GetBytes((short)2));
            file.Seek(256 + 8, SeekOrigin.Begin);
            file.Write(BitConverter.GetBytes((short)4));
        }
        var cropped = ImageSequenceReader.Create(folder.File("a.gsd"));
        Assert.Equal(4, cropped.Metadata.Image.Width);
        // Column 1 of the cropped view is stored column 2 + 1 = 3.
        Assert.Equal(PixelSignal(reader, 3, 1, 3), PixelSignal(cropped, 1, 1, 3));
        Assert.Equal(AnalogPoints(60), Assert.Single(cropped.GetEmbeddedSignals()).Points);
    }

    [Fact]
    public void RawSequenceKeepsBackgroundReferenceMaskAndMetadata()
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence(bitDepth: 12);
        sequence.Scale = new ImageScale(0.5, 0.25);
        var reader = WriteAndOpen(folder, ImageFormats.RAW, "a.raw", sequence);
        // The reader is recreated after the sidecar is deleted, so every check below comes from
        // the RAW file alone.
        File.Delete(folder.File("a.json"));
        reader = ImageSequenceReader.Create(folder.File("a.raw"));

        var read = reader.Open(null, default);
        TestData.AssertSameFrames(sequence.ToList(), read.ToList());
        Assert.Equal(sequence.Background.Pixels, read.Background.Pixels);
        Assert.Equal(sequence.ReferenceFrame.Pixels, read.ReferenceFrame.Pixels);
        Assert.Equal(sequence.Mask.GetByteArray(), read.Mask.GetByteArray());
        Assert.Equal((12, 0.001, 3), (read.BitDepth, read.SamplingTime, read.Metadata.Acquisition.FrameCount));
        Assert.Equal(new ImageScale(0.5, 0.25), read.Scale);
        Assert.Equal([TestData.Region], read.Metadata.Image.Regions);
        Assert.Equal([1003.0, 1103, 1203], PixelSignal(reader, 3, 0, 3));
        Assert.Empty(reader.GetEmbeddedSignals());
    }

    [Fact]
    public void RawFileWithOlderXmlHeaderOpens()
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence(bitDepth: 16);
        // Header version 3: XML metadata of the older desktop version, read through RawFileHeader.
        var xml = Encoding.UTF8.GetBytes("<ImageSequenceMetaData><Acquisition><FrameRate>1000</FrameRate>"
            + "<NumberOfFrames>3</NumberOfFrames></Acquisition><Image><Height>4</Height><Width>6</Width><Regions>"
            + "<ImageROI><Width>4</Width><Height>4</Height><X>2</X><Y>0</Y></ImageROI></Regions></Image></ImageSequenceMetaData>");

        var path = folder.File("old.raw");
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            // The layout is version 3, the XML byte length, the XML, and an 8-byte zero. Pixel
            // data then starts at offset 512: background, reference frame, mask bytes and the
            // frames.
            writer.Write(3);
            writer.Write(xml.Length);
            writer.Write(xml);
            writer.Write(0L);
            writer.Seek(512, SeekOrigin.Begin);
            foreach (var frame in new[] { sequence.Background, sequence.ReferenceFrame })
                writer.Write(MemoryMarshalBytes(frame));
            writer.Write(sequence.Mask.GetByteArray());
            foreach (var frame in sequence)
                writer.Write(MemoryMarshalBytes(frame));
        }

        var read = ImageSequenceReader.Create(path).Open(null, default);
        Assert.Equal([TestData.Region], read.Metadata.Image.Regions);
        // A FrameRate of 1000 in the XML becomes a sampling time of 0.001 s.
        Assert.Equal(0.001, read.SamplingTime);
        TestData.AssertSameFrames(sequence.ToList(), read.ToList());

        // Read and Write run through a memory stream. The rewritten header reads back as version
        // 4, keeping the XML frame count and region.
        var resaved = new MemoryStream();
        using (var stream = File.OpenRead(path))
            RawFileHeader.Read(stream).Write(resaved);
        resaved.Position = 0;
        var header = RawFileHeader.Read(resaved);
        Assert.Equal((4, 3), (header.Version, header.FrameCount));
        Assert.Equal([TestData.Region], header.Regions);
    }

    /// <summary>
    /// Copies the first frame.Size bytes of the ushort pixel array as raw bytes in machine byte
    /// order.
    /// </summary>
    private static byte[] MemoryMarshalBytes(Frame frame)
    {
        var bytes = new byte[frame.Size];
        Buffer.BlockCopy(frame.Pixels, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    [Theory]
    [InlineData(ImageFormats.TIFF, "v.tif")]
    [InlineData(ImageFormats.GSD, "v.gsd")]
    [InlineData(ImageFormats.RAW, "v.raw")]
    public void VirtualSequenceReadsFramesOnDemand(ImageFormats format, string name)
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence();
        var virtualSequence = new VirtualImageSequence(WriteAndOpen(folder, format, name, sequence));

        Assert.Equal(3, virtualSequence.Count);
        TestData.AssertSameFrames(sequence.ToList(), virtualSequence.ToList());
        var buffer = new double[2];
        // Pixel (4, 1) has index 10, so the two samples from frame 1 are 1000 + 100 + 10 and 1000
        // + 200 + 10.
        virtualSequence.GetSignal(4, 1, 1, 2, buffer, null, default);
        Assert.Equal([1110.0, 1210], buffer);
        // The mask is compared only for RAW, the format the raw test shows keeping a mask.
        if (format == ImageFormats.RAW)
            Assert.Equal(sequence.Mask.GetByteArray(), virtualSequence.Mask.GetByteArray());
    }

    [Fact]
    public void RoiFileKeepsEveryShapeKind()
    {
        using var folder = new TempFolder();
        var sequence = TestData.Sequence();
        Shape[] shapes =
        [
            new Point2D(1, 2), new Line2D(new Point2D(0, 0), new Point2D(3, 4)),
            new Polyline([new Point2D(0, 1), new Point2D(2, 3), new Point2D(4, 5)]),
            new Polygon([new Point2D(1, 1), new Point2D(2, 1), new Point2D(2, 2)]),
            new Zensalor.Core.Analysis.Rectangle(1, 2, 3, 4), new Circle(2, 2, new Point2D(3, 2)),
            new BinaryMask([0, 1, 1, 0, 1, 0], 3, 2)
        ];
        for (var i = 0; i < shapes.Length; i++)
        {
            // The non-ASCII µ in each name and a distinct color per index check that text and
            // color survive the file.
            shapes[i].Name = $"shape {i} µ";
            shapes[i].Color = Color.FromArgb(0xFF000000 + (uint)i);
            sequence.RegionsOfInterest.Add(shapes[i]);
        }
        // WriteROI writes a.roi beside the given a.tif path.
        ImageSequenceWriter.Create(ImageFormats.TIFF, new FileSystem()).WriteROI(folder.File("a.tif"), sequence);

        using var stream = File.OpenRead(folder.File("a.roi"));
        var read = ShapeCollection.FromStream(stream);
        Assert.Equal(shapes.Select(s => (s.GetType(), s.Name, s.Color)), read.Select(s => (s.GetType(), s.Name, s.Color)));
        Assert.Equal((1.0, 2.0), (((Point2D)read[0]).X, ((Point2D)read[0]).Y));
        // The line from (0, 0) to (3, 4) has length 5.
        Assert.Equal(5, ((Line2D)read[1]).GetLength());
        Assert.Equal([4.0, 5], new[] { ((Polyline)read[2]).Vertices[2].X, ((Polyline)read[2]).Vertices[2].Y });
        Assert.Equal(3, ((Polygon)read[3]).Vertices.Count);
        var rect = (Zensalor.Core.Analysis.Rectangle)read[4];
        Assert.Equal((1.0, 2.0, 3.0, 4.0), (rect.X, rect.Y, rect.Width, rect.Height));
        Assert.Equal(3, ((Circle)read[5]).Edge.X);
        Assert.Equal([0, 1, 1, 0, 1, 0], ((BinaryMask)read[6]).GetByteArray());
        // Serializing the read shapes and parsing them again gives the same count.
        Assert.Equal(read.Count, ShapeCollection.FromByteArray(read.ToByteArray()).Count);
    }

    [Fact]
    public void ReadersRefuseBadFiles()
    {
        using var folder = new TempFolder();
        // Refused for the .bmp extension; no file with that name is ever written.
        Assert.Throws<ArgumentException>(() => ImageSequenceReader.Create(folder.File("a.bmp")));

        // Packs 16-bit words in machine byte order, which produces the little-endian layout the
        // "II" headers below claim.
        void WriteTiff(string name, params ushort[] words)
        {
            var bytes = new byte[words.Length * 2];
            Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            File.WriteAllBytes(folder.File(name), bytes);
        }
        // 0x4D4D marks big-endian byte order, and that is refused as unsupported rather than as
        // malformed.
        WriteTiff("be.tif", 0x4D4D, 42, 8, 0);
        Assert.Throws<NotSupportedException>(() => ImageSequenceReader.Create(folder.File("be.tif")));
        // The magic number is 41 instead of 42.
        WriteTiff("v.tif", 0x4949, 41, 8, 0);
        Assert.Throws<FileFormatException>(() => ImageSequenceReader.Create(folder.File("v.tif")));
        // The words 8, 0 form the 32-bit offset 8. There the file holds an entry count of 500, far
        // more entries than the file contains.
        WriteTiff("count.tif", 0x4949, 42, 8, 0, 500, 0);
        Assert.Throws<FileFormatException>(() => ImageSequenceReader.Create(folder.File("count.tif")));

        // One page whose next-directory offset points back at itself.
        var circular = folder.File("circular.tif");
        using (var stream = File.Create(circular))
        {
            stream.Write(NativeMethods.GetStructBytes(new TiffFileHeader(8)));
            var dir = new TiffDirectory();
            dir.SetTag(Tiff.TagIds.ImageWidth, (ushort)2);
            dir.SetTag(Tiff.TagIds.ImageLength, (ushort)2);
            dir.SetTag(Tiff.TagIds.StripOffsets, 0u);
            dir.Write(stream, new byte[8], false);
            // Offset 8 + 2 + 3 * 12 skips the 2-byte entry count and three 12-byte entries,
            // landing on the next-directory offset, which is overwritten with 8.
            stream.Seek(8 + 2 + 3 * 12, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes(8u));
        }
        Assert.Throws<FileFormatException>(() => ImageSequenceReader.Create(circular));

        // A GSD file of 1000 zero bytes is refused.
        File.WriteAllBytes(folder.File("zero.gsd"), new byte[1000]);
        Assert.Throws<FileFormatException>(() => ImageSequenceReader.Create(folder.File("zero.gsd")));

        // After version 3, the XML length bytes FF FF FF FF read as -1.
        Assert.Throws<FileFormatException>(() => RawFileHeader.Read(new MemoryStream([3, 0, 0, 0, 255, 255, 255, 255])));
        var header = new MemoryStream();
        new RawFileHeader { Regions = [] }.Write(header);
        // The last four bytes of a freshly written header are set to -1.
        header.Seek(-4, SeekOrigin.End);
        header.Write(BitConverter.GetBytes(-1));
        header.Position = 0;
        Assert.Throws<FileFormatException>(() => RawFileHeader.Read(header));
        // Write refuses a header with 29 regions.
        var regions = Enumerable.Repeat(TestData.Region, 29).ToArray();
        Assert.Throws<InvalidOperationException>(() => new RawFileHeader { Regions = regions }.Write(new MemoryStream()));
    }

    [Fact]
    public void ShapeDataWithUnknownFormatOrShortCountsIsRefused()
    {
        // A leading 2 gives an empty collection instead of an exception.
        Assert.Empty(ShapeCollection.FromByteArray(BitConverter.GetBytes(2).Concat(BitConverter.GetBytes(1)).ToArray()));
        var tooMany = new MemoryStream();
        var writer = new BinaryWriter(tooMany);
        // This stream holds the format 1 and a count of 100, followed by a single further int.
        writer.Write(1);
        writer.Write(100);
        writer.Write(0);
        Assert.Throws<InvalidDataException>(() => ShapeCollection.FromByteArray(tooMany.ToArray()));
        var polygon = new ShapeCollection([new Polygon([new Point2D(0, 0)])]).ToByteArray();
        // Writes 1000 into the int 20 bytes from the end of a one-vertex polygon's bytes, and that
        // count must be refused.
        BitConverter.GetBytes(1000).CopyTo(polygon, polygon.Length - 20);
        Assert.Throws<InvalidDataException>(() => ShapeCollection.FromByteArray(polygon));
    }
}
