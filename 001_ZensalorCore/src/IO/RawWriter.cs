/*
 * Writes the header, seeks to the header's background offset, then writes the background, the
 * reference, the mask bytes and the frames back to back, matching the offsets RawReader computes.
 * The sidecar is written after the file is closed.
 */
using System.Runtime.InteropServices;
using Zensalor.Core.IO.RAW;

namespace Zensalor.Core.IO;

/// <summary>
/// Writes raw image files in the layout <see cref="RawReader"/> reads, with a version 4 header, and
/// the .json metadata sidecar. Waveforms are not stored in raw files.
/// </summary>
public class RawWriter : ImageSequenceWriter
{
    public RawWriter(IFileSystem fs) : base(fs)
    {
    }

    public RawWriter()
    {
    }

    public override void Write(string filePath, ImageSequence images, IEnumerable<Waveform> signals,
        IProgress<double> progress, CancellationToken cancelToken = default)
    {
        var header = new RawFileHeader
        {
            FrameCount = images.Count,
            SamplingTime = images.SamplingTime,
            ImageWidth = images.Width,
            ImageHeight = images.Height,
            BitDepth = images.BitDepth,
            PixelWidth = images.Scale.PixelWidthMillimeters,
            PixelHeight = images.Scale.PixelHeightMillimeters,
            Regions = images.Metadata.Image.Regions
        };

        using (Stream file = _fs.FileCreate(filePath))
        {
            header.Write(file);
            // Any gap between the end of the header and the background offset is skipped.
            file.Seek(header.GetBackgroundOffset(), SeekOrigin.Begin);
            WritePixels(file, images.Background);
            WritePixels(file, images.ReferenceFrame);
            // The reader finds the frames from the header's mask size, so these bytes must be
            // exactly that many.
            file.Write(images.Mask.Values.Span);
            for (var i = 0; i < images.Count; i++)
            {
                WritePixels(file, images[i]);
                progress?.Report((i + 1) * 100.0 / images.Count);
                // A cancelled write leaves the frames written so far and returns before the
                // sidecar is written.
                if (cancelToken.IsCancellationRequested)
                    return;
            }
        }

        WriteMetadataFile(filePath, images.Metadata);
    }

    private static void WritePixels(Stream file, Frame frame) =>
        file.Write(MemoryMarshal.AsBytes(frame.Pixels.AsSpan()));
}
