/*
 * Reads the raw layout by seeking to offsets computed from the header, and opens the file anew for
 * each frame, mask or pixel-signal read. ReadEmbeddedMetadata stores the header in _header, so the
 * lazy Header property reads it again only when that method has not run. Open reads every frame
 * first, then the background, reference and mask, and builds the sequence from them.
 */
using System.Runtime.InteropServices;
using Zensalor.Core.IO.RAW;

namespace Zensalor.Core.IO;

/// <summary>
/// Reads raw image files: the <see cref="RawFileHeader"/> at 0, then the background, the reference,
/// the mask (one byte a pixel) and the frames one after another.
/// </summary>
public class RawReader : ImageSequenceReader
{
    private RawFileHeader _header;

    public RawReader(string filePath) : base(filePath)
    {
    }

    /// <summary>
    /// Read here when a .json sidecar supplied the metadata and ReadEmbeddedMetadata did not run.
    /// </summary>
    private RawFileHeader Header => _header ??= ReadHeader();

    public override ImageSequence Open(IProgress<double> progress, CancellationToken cancelToken)
    {
        var frames = new List<Frame>();
        for (var i = 0; i < Header.FrameCount; i++)
        {
            frames.Add(GetFrame(i));
            progress?.Report((i + 1) * 100.0 / Header.FrameCount);
            // Cancellation is checked only after the frame is added and reported, so at least one
            // frame is read, and a cancelled open returns null rather than a partial sequence.
            if (cancelToken.IsCancellationRequested)
                return null;
        }

        return new ImageSequence(frames, GetBackground(), GetReference(), GetMask(), Metadata)
        {
            FilePath = _filePath,
            DateSaved = DateTime.Now
        };
    }

    public override Frame GetFrame(int index) => ReadFrame(GetFrameOffset(index));

    public override Frame GetBackground() => ReadFrame(Header.GetBackgroundOffset());

    public override Frame GetReference() => ReadFrame(Header.GetReferenceOffset());

    public byte[] GetMask()
    {
        // ReadExactly throws if the file ends before the header's mask size is read.
        var mask = new byte[Header.GetMaskSize()];
        using var stream = File.OpenRead(_filePath);
        stream.Seek(Header.GetMaskOffset(), SeekOrigin.Begin);
        stream.ReadExactly(mask);
        return mask;
    }

    public override void GetPixelSignal(int x, int y, int startFrame, int frameCount, Span<double> buffer, IProgress<double> progress, CancellationToken cancelToken)
    {
        // Byte offset of the pixel inside any frame: for a 16-pixel-wide image, pixel (5, 3) is at
        // (16 * 3 + 5) * 2 = 106.
        long pixelOffset = (Header.ImageWidth * y + x) * sizeof(ushort);
        using var stream = File.OpenRead(_filePath);
        using var reader = new BinaryReader(stream);
        for (var i = 0; i < frameCount; i++)
        {
            // One seek and one 2-byte read per frame, so the cost follows frameCount, not frame
            // size; on cancellation, the entries from that point on keep their earlier values.
            stream.Seek(GetFrameOffset(startFrame + i) + pixelOffset, SeekOrigin.Begin);
            buffer[i] = reader.ReadUInt16();
            progress?.Report(100.0 * (i + 1) / frameCount);
            if (cancelToken.IsCancellationRequested)
                break;
        }
    }

    /// <summary>
    /// Raw files hold no analog channels.
    /// </summary>
    public override List<Signal> GetEmbeddedSignals() => new();

    protected override ImageSequenceMetadata ReadEmbeddedMetadata()
    {
        // Kept in the field so that later Header reads reuse it and do not open the file again.
        _header = ReadHeader();
        var metadata = new ImageSequenceMetadata
        {
            Name = Path.GetFileNameWithoutExtension(_filePath),
            DateCreated = File.GetCreationTime(_filePath)
        };
        metadata.Image.Width = _header.ImageWidth;
        metadata.Image.Height = _header.ImageHeight;
        metadata.Image.BitDepth = _header.BitDepth;
        metadata.Image.Regions = _header.Regions.ToArray();
        metadata.Image.SamplingTime = _header.SamplingTime;
        metadata.Acquisition.FrameCount = _header.FrameCount;
        metadata.Calibration.Scale = new ImageScale(_header.PixelWidth, _header.PixelHeight);
        return metadata;
    }

    private RawFileHeader ReadHeader()
    {
        using var stream = File.OpenRead(_filePath);
        return RawFileHeader.Read(stream);
    }

    /// <summary>
    /// Frames follow the mask back to back: frame 2 starts at the mask offset + the mask size + 2
    /// frame sizes.
    /// </summary>
    private long GetFrameOffset(int index) =>
        Header.GetMaskOffset() + Header.GetMaskSize() + (long)index * Header.GetFrameSize();

    private Frame ReadFrame(long offset)
    {
        var pixels = new ushort[Header.ImageWidth * Header.ImageHeight];
        using (var stream = File.OpenRead(_filePath))
        {
            stream.Seek(offset, SeekOrigin.Begin);
            // The bytes go straight into the ushort array, so they are taken in the machine's byte
            // order. BitDepth and Regions come from Metadata, not the header, so a sidecar's
            // values win.
            stream.ReadExactly(MemoryMarshal.AsBytes(pixels.AsSpan()));
        }
        return new Frame(pixels, Metadata.Image.BitDepth, Header.ImageWidth, Header.ImageHeight, Metadata.Image.Regions);
    }
}
