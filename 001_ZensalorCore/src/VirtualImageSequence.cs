/*
 * Presents an image sequence backed by an ImageSequenceReader, fetching frames from it on each
 * index instead of holding them in memory. Count comes from the reader's metadata frame count, and
 * the background, reference frame and mask are read from the reader on first access and then
 * cached. Setting any of these three marks FrameDataChanged and stamps DateModified. An extra
 * GetSignal overload checks bounds and reads one pixel's values through the reader, with progress
 * reporting and cancellation.
 */
using Zensalor.Core.IO;
using Zensalor.Core.Analysis;
using Zensalor.Core.Drawing;

namespace Zensalor.Core;

/// <summary>
/// A sequence of images that lazily loads image data from a file.
/// </summary>
public class VirtualImageSequence : ImageSequence
{
    /// <summary>
    /// The reader supplies the metadata, frames, background, reference and pixel signals.
    /// </summary>
    private readonly ImageSequenceReader _reader;
    private Frame _referenceFrame;
    private Frame _background;
    private BinaryMask _mask;

    /// <summary>
    /// Constructs a <see cref="VirtualImageSequence"/> using a file reader.
    /// </summary>
    /// <param name="reader">The file reader.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public VirtualImageSequence(ImageSequenceReader reader)
        : base(reader.Metadata)
    {
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        FilePath = _reader.FilePath;
        DateSaved = DateTime.Now;
        // A RawReader provides its own mask, so it is loaded right away instead of being built
        // from the region list.
        if (_reader is RawReader rawReader)
        {
            _mask = new BinaryMask(rawReader.GetMask(), Width, Height);
        }
    }

    /// <summary>
    /// The file name.
    /// </summary>
    public string FileName => Path.GetFileName(_reader.FilePath);

    /// <inheritdoc />
    public override Frame this[int index] => _reader.GetFrame(index);

    /// <inheritdoc />
    public override Frame ReferenceFrame
    {
        // The reader is queried once; the result is cached until replaced.
        get => _referenceFrame ??= _reader.GetReference();
        set
        {
            _referenceFrame = value;
            // FrameDataChanged records that the in-memory frame data now differs from what the
            // reader holds.
            FrameDataChanged = true;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public override Frame Background
    {
        get => _background ??= _reader.GetBackground();
        set
        {
            _background = value;
            FrameDataChanged = true;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public override BinaryMask Mask
    {
        get
        {
            // A RawReader mask is used when available; for other readers, the mask comes from the
            // base class's region-based build.
            if (_reader is RawReader rawReader)
            {
                return _mask ??= new BinaryMask(rawReader.GetMask(), Width, Height);
            }
            return _mask ??= base.Mask;
        }
        protected set
        {
            _mask = value;
            FrameDataChanged = true;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public override int Count => _reader.Metadata.Acquisition.FrameCount;

    /// <summary>
    /// Get the ADC signal for a given pixel.
    /// </summary>
    public void GetSignal(int x, int y, int startFrame, int endFrame, Span<double> buffer,
        IProgress<double> progress, CancellationToken cancelToken)
    {
        // Checks pixel and frame bounds before calling the reader.
        if (x < 0 || x >= Width) throw new IndexOutOfRangeException(nameof(x));
        if (y < 0 || y >= Height) throw new IndexOutOfRangeException(nameof(y));
        if (startFrame < 0) throw new IndexOutOfRangeException(nameof(startFrame));
        if (endFrame >= Count) throw new IndexOutOfRangeException(nameof(endFrame));
        if (buffer == null) throw new ArgumentNullException(nameof(buffer));
        // The reader takes a start frame and a frame count; frames 2 through 5 become start 2 and
        // count 4.
        _reader.GetPixelSignal(x, y, startFrame, endFrame - startFrame + 1, buffer, progress, cancelToken);
    }

    /// <inheritdoc />
    public override string ToString() => _reader.Metadata.ToString();
}
