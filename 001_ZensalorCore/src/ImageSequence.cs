/*
 * Holds an in-memory sequence of image frames together with its metadata, analysis mask,
 * background and reference frames, and regions of interest. Most descriptive properties read and
 * write straight through to the ImageSequenceMetadata object, and edits that change content also
 * stamp DateModified. Frames go in through Add or AddRange, which keep
 * Metadata.Acquisition.FrameCount equal to Count. GetSignal gathers one pixel's value across
 * frames, and CopyRange, GetRange and DeepCopy build new sequences from a fresh or copied metadata
 * object. ImageStats computes min, max and mean over a frame's regions.
 */
using System.Collections;
using System.Text.Json;
using Zensalor.Core.Analysis;
using Zensalor.Core.Drawing;
using Zensalor.Core.IO;

namespace Zensalor.Core;

/// <summary>
/// A collection of frames captured by the imaging device.
/// </summary>
public partial class ImageSequence : ObservableObject, IMutableData, IImageSequence
{
    /// <summary>
    /// Base storage for frames; subclasses that override the indexer and Count may leave it empty.
    /// </summary>
    private readonly List<Frame> _frames;
    /// <summary>
    /// The background and reference fields stay null until first read, when the getters fill them
    /// from DefaultFrame.
    /// </summary>
    private Frame _backgroundFrame;
    private Frame _referenceFrame;
    private BinaryMask _mask;
    private ShapeCollection _regionsOfInterest;
    private DateTime _dateSaved;
    private string _filePath;

    /// <summary>
    /// Constructs an <see cref="ImageSequence"/> object.
    /// </summary>
    /// <param name="frames">The collection of <see cref="Frame"/>s this <see cref="ImageSequence"/> will hold.</param>
    /// <param name="background">The background image frame.</param>
    /// <param name="reference">The reference image frame.</param>
    /// <param name="mask">The initial mask.</param>
    /// <param name="metadata">The image metadata.</param>
    public ImageSequence(
        IReadOnlyList<Frame> frames,
        Frame background,
        Frame reference,
        byte[] mask,
        ImageSequenceMetadata metadata)
    {
        // ToList builds a new list, so later changes to the caller's list do not alter this
        // sequence.
        _frames = frames.ToList();
        _backgroundFrame = background;
        _referenceFrame = reference;
        Metadata = metadata;
        // The mask is sized from the metadata image size and cannot be removed.
        _mask = new BinaryMask(mask, metadata.Image.Width, metadata.Image.Height)
        {
            Name = "All pixels",
            IsVisible = false,
            IsRemovable = false
        };
        // A modified date earlier than the creation date is raised to the creation date, so
        // DateModified is never before DateCreated.
        if (metadata.DateModified < metadata.DateCreated)
            metadata.DateModified = metadata.DateCreated;
        // Assigning through the property rather than the field subscribes the change handler, so
        // edits to the regions stamp DateModified.
        RegionsOfInterest = new ShapeCollection();
    }

    /// <summary>
    /// Constructs an <see cref="ImageSequence"/> using the supplied metadata.
    /// </summary>
    /// <param name="metadata">The metadata.</param>
    protected ImageSequence(ImageSequenceMetadata metadata)
    {
        // No frames, mask, background or reference are set here; Mask, Background and
        // ReferenceFrame create theirs lazily on first read.
        _frames = new List<Frame>();
        Metadata = metadata;
        if (metadata.DateModified < metadata.DateCreated)
            metadata.DateModified = metadata.DateCreated;
        RegionsOfInterest = new ShapeCollection();
    }

    /// <summary>
    /// The single region covers the whole image, so a later Mask read gives InitMask a full-frame
    /// region and every pixel is set.
    /// </summary>
    public static ImageSequence New(int width, int height, int bitDepth = 16)
    {
        var imageSequenceMetadata = new ImageSequenceMetadata
        {
            Image = new CameraInfo
            {
                BitDepth = bitDepth,
                Width = width,
                Height = height,
                Regions = new[] { new Rectangle(0, 0, width, height) }
            }
        };

        return new ImageSequence(imageSequenceMetadata);
    }

    /// <summary>
    /// Constructs an <see cref="ImageSequence"/> using the supplied metadata.
    /// </summary>
    /// <param name="metadata">The metadata.</param>
    /// <remarks>This constructor provides a way to create empty image sequences to fill out.</remarks>
    public static ImageSequence FromMetadata(ImageSequenceMetadata metadata) => new(metadata);

    /// <inheritdoc />
    public virtual Frame this[int index] => _frames[index];

    /// <inheritdoc />
    public virtual int Count => _frames.Count;

    /// <summary>
    /// Gets an enumerator object to iterate through frames.
    /// </summary>
    public IEnumerator<Frame> GetEnumerator()
    {
        // Goes through the virtual indexer and Count, so subclasses that load frames elsewhere are
        // enumerated the same way.
        for (var i = 0; i < Count; i++)
            yield return this[i];
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    #region Metadata Properties

    /// <inheritdoc />
    public Guid Id
    {
        get => Metadata.Id;
        set => Metadata.Id = value;
    }

    /// <inheritdoc />
    public Guid ParentId
    {
        get => Metadata.ParentId;
        set => Metadata.ParentId = value;
    }

    /// <inheritdoc />
    public string Name
    {
        get => Metadata.Name;
        set
        {
            // Assigning the current name does nothing; otherwise the DateModified setter raises
            // its own notification before the Name notification.
            if (value == Metadata.Name)
                return;
            Metadata.Name = value;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public string Comment
    {
        get => Metadata.Comment;
        set
        {
            // Null or empty values are ignored, so this setter cannot clear an existing comment.
            if (value == Metadata.Comment || string.IsNullOrEmpty(value))
                return;
            Metadata.Comment = value;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public DateTime DateCreated
    {
        get => Metadata.DateCreated;
        set => Metadata.DateCreated = value;
    }

    /// <inheritdoc />
    public DateTime DateModified
    {
        get => Metadata.DateModified;
        set
        {
            // Every assignment raises a notification, even when the value is unchanged.
            Metadata.DateModified = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public DateTime DateSaved
    {
        get => _dateSaved;
        set
        {
            _dateSaved = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public string FilePath
    {
        get => _filePath;
        set
        {
            if (value == _filePath)
                return;
            _filePath = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<string> History
    {
        get => Metadata.History;
        set
        {
            // ToList stores a new list, so later changes to the caller's collection do not reach
            // the metadata.
            Metadata.History = value.ToList();
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public IReadOnlySet<string> Tags
    {
        get => Metadata.Tags;
        set
        {
            // Only a HashSet replaces the tags; any other set leaves them unchanged, but the
            // notification is still raised.
            if (value is HashSet<string> hashSet)
                Metadata.Tags = hashSet;
            OnPropertyChanged();
        }
    }
    #endregion

    private const int DefaultBitDepth = 16;

    /// <summary>
    /// Each read of this property returns a new object: a deep copy of the first frame, or an empty
    /// 16-bit frame of the image size when there are no frames.
    /// </summary>
    private Frame DefaultFrame => _frames.Count > 0
        ? _frames[0].DeepCopy()
        : new EmptyFrame(Width, Height, DefaultBitDepth);

    /// <inheritdoc />
    public virtual Frame Background
    {
        // The first read caches a default frame, so later reads return the same object.
        get => _backgroundFrame ??= DefaultFrame;
        set
        {
            // Rejects frames whose size or bit depth differs from the metadata; for a 64x64,
            // 16-bit sequence, a 32x32 frame throws.
            if (value.Width != Width || value.Height != Height)
                throw new ArgumentException(
                    $"Invalid frame size. Expected {Width}x{Height}.");
            if (value.BitDepth != BitDepth)
                throw new ArgumentException($"Invalid bit depth. Expected {BitDepth}bpp.");
            _backgroundFrame = value;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public virtual Frame ReferenceFrame
    {
        // Uses the same lazy default and the same size and bit-depth checks as Background.
        get => _referenceFrame ??= DefaultFrame;
        set
        {
            if (value.Width != Width || value.Height != Height)
                throw new ArgumentException(
                    $"Invalid frame size. Expected {Width}x{Height}.");
            if (value.BitDepth != BitDepth)
                throw new ArgumentException(
                    $"Invalid bit depth. Expected {BitDepth}bpp.");
            _referenceFrame = value;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public ImageSequenceMetadata Metadata { get; private set; }

    /// <inheritdoc />
    public ImageScale Scale
    {
        get => Metadata.Calibration.Scale;
        set
        {
            Metadata.Calibration.Scale = value;
            DateModified = DateTime.Now;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The analysis mask. Constructed from the region of interest defined in the image metadata.
    /// </summary>
    public virtual BinaryMask Mask
    {
        // The mask is built from Metadata.Image.Regions only when no mask was passed in, and the
        // result is cached.
        get => _mask
               ?? (_mask = InitMask(Metadata.Image.Width, Metadata.Image.Height, Metadata.Image.Regions));
        protected set
        {
            _mask = value;
            OnPropertyChanged();
            DateModified = DateTime.Now;
        }
    }

    /// <summary>
    /// Builds a w*h byte mask in row-major order where 255 marks included pixels and 0 excluded
    /// ones; at least one region is expected, since regions[0] is read first.
    /// </summary>
    private static BinaryMask InitMask(int w, int h, IReadOnlyList<Rectangle> regions)
    {
        var mask = new byte[w * h];
        // Example: w=4, h=3 and one region at X=1, Y=1, 2x2 pixels; rows 1 and 2 are filled at
        // indices 5-6 and 9-10, and every other byte stays 0.
        if (regions[0].Width != w || regions[0].Height != h)
        {
            // If the first region doesn't match the image size, then
            // only the pixels inside the regions are filled in.
            foreach (var region in regions)
            {
                for (var i = region.Y; i < region.Y + region.Height; i++)
                {
                    // Each row of a region is a contiguous run of region.Width bytes starting at
                    // i*w+region.X.
                    var destSpan = new Span<byte>(mask, i * w + region.X, region.Width);
                    destSpan.Fill((byte)255);
                }
            }
        }
        else
        {
            Array.Fill(mask, (byte)255);
        }

        return new BinaryMask(mask, w, h)
        {
            Name = "All pixels",
            IsVisible = false
        };
    }

    /// <summary>
    /// Regions of interest.
    /// </summary>
    public ShapeCollection RegionsOfInterest
    {
        // Creates an empty collection on first read and subscribes the handler, so a new
        // collection also stamps DateModified.
        get
        {
            if (_regionsOfInterest is not null)
                return _regionsOfInterest;
            _regionsOfInterest = new ShapeCollection();
            _regionsOfInterest.CollectionChanged += RegionsOfInterest_CollectionChanged;
            return _regionsOfInterest;
        }
        set
        {
            // The previous collection is unsubscribed first, so its later changes no longer stamp
            // DateModified on this sequence.
            if (_regionsOfInterest is not null)
                _regionsOfInterest.CollectionChanged -= RegionsOfInterest_CollectionChanged;
            _regionsOfInterest = value;
            _regionsOfInterest.CollectionChanged += RegionsOfInterest_CollectionChanged;
        }
    }

    /// <summary>
    /// Any add, remove or reset in the region collection counts as a modification.
    /// </summary>
    private void RegionsOfInterest_CollectionChanged(
        object? sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => DateModified = DateTime.Now;

    /// <summary>
    /// Image bit depth.
    /// </summary>
    public int BitDepth => Metadata.Image.BitDepth;

    /// <summary>
    /// Image width (pixels).
    /// </summary>
    public int Width => Metadata.Image.Width;

    /// <summary>
    /// Image height (pixels).
    /// </summary>
    public int Height => Metadata.Image.Height;

    /// <summary>
    /// The acquisition start time in milliseconds.
    /// </summary>
    public double StartTime => Metadata.Acquisition.StartDelay;

    /// <summary>
    /// The acquisition sampling time in milliseconds.
    /// </summary>
    public double SamplingTime => Metadata.Image.SamplingTime;

    /// <inheritdoc />
    public bool FrameDataChanged { get; set; }

    /// <inheritdoc />
    public bool IsOldFormat { get; set; }

    /// <inheritdoc />
    public void Dispose()
    {
        // Clears the frame list and detaches the region handler; frames are not disposed
        // individually.
        _frames.Clear();
        if (_regionsOfInterest is not null)
            _regionsOfInterest.CollectionChanged -= RegionsOfInterest_CollectionChanged;
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public ImageSequence DeepCopy()
    {
        // Metadata is copied first because Width, Height and BitDepth come from it, and Add,
        // Background and ReferenceFrame validate against them.
        var sequence = FromMetadata(Metadata.DeepCopy());
        for (var i = 0; i < Count; i++)
            sequence.Add(this[i].DeepCopy());
        // Reading sequence.Mask builds a default mask from the copied metadata, which is then
        // overwritten with this sequence's mask bytes.
        sequence.Mask.Overwrite(Mask.GetByteArray());
        sequence.Background = Background.DeepCopy();
        sequence.ReferenceFrame = ReferenceFrame.DeepCopy();
        sequence.DateSaved = DateSaved;
        // The copy gets its own region collection, so adding or removing a region in either
        // sequence leaves the other unchanged; the shapes themselves are shared.
        sequence.RegionsOfInterest = new ShapeCollection(RegionsOfInterest);
        return sequence;
    }

    /// <inheritdoc />
    public void Add(Frame frame)
    {
        if (frame.Width != Width || frame.Height != Height)
            throw new ArgumentException($"Invalid frame size. Expected {Width}x{Height}.");
        if (frame.BitDepth != BitDepth)
            throw new ArgumentException($"Invalid bit depth. Expected {BitDepth}bpp.");
        _frames.Add(frame);
        // Keeps the metadata frame count equal to the list count after each append.
        Metadata.Acquisition.FrameCount = Count;
        OnPropertyChanged(nameof(Count));
    }

    /// <inheritdoc />
    public void AddRange(IEnumerable<Frame> frames)
    {
        // Appends the frames and then sets FrameCount once to the new count.
        _frames.AddRange(frames);
        Metadata.Acquisition.FrameCount = Count;
        OnPropertyChanged(nameof(Count));
    }

    /// <inheritdoc />
    public Signal GetSignal(int x, int y)
    {
        // Reads every frame; with zero frames the range 0..-1 is empty and the signal has no
        // samples.
        var buffer = new ushort[Count];
        GetSignal(x, y, 0, Count - 1, buffer);
        // The baseline is the reference frame's value at the same pixel, indexed row-major as
        // y*Width+x.
        return new Signal(buffer, SamplingTime, StartTime, SignalFormats.Raw)
        {
            Baseline = ReferenceFrame.Pixels[y * Width + x]
        };
    }

    /// <inheritdoc />
    public Signal GetSignal(int x, int y, int startFrame, int endFrame)
    {
        var buffer = new ushort[endFrame - startFrame + 1];
        GetSignal(x, y, startFrame, endFrame, buffer);
        var signalTime = SamplingTime;
        // The signal starts at the time of its first frame: StartTime 10 ms, SamplingTime 2 ms and
        // startFrame 3 give 16 ms.
        var start = StartTime + (signalTime * startFrame);
        return new Signal(buffer, signalTime, start, SignalFormats.Raw)
        {
            Baseline = ReferenceFrame.Pixels[y * Width + x]
        };
    }

    /// <inheritdoc />
    public void GetSignal(int x, int y, Span<ushort> buffer)
    {
        GetSignal(x, y, 0, Count - 1, buffer);
    }

    /// <summary>
    /// Copies the pixel (x,y) of frames start through end, both included, into buffer[0..].
    /// </summary>
    public void GetSignal(int x, int y, int start, int end, Span<ushort> buffer)
    {
        // The buffer must hold at least end-start+1 values, or the span indexer throws
        // IndexOutOfRangeException.
        for (var i = start; i <= end; i++)
            buffer[i - start] = this[i].GetPixel(x, y);
    }

    /// <inheritdoc />
    public ulong GetSize()
    {
        ulong size = 0;
        // Adds two bytes per pixel for each region, casting to ulong before multiplying so large
        // images do not overflow int; it scales by the metadata FrameCount, not Count. Example:
        // one 100x50 region is 10,000 bytes, and 20 frames give 200,000.
        foreach (var roi in Metadata.Image.Regions)
            size += (ulong)roi.Width * (ulong)roi.Height * 2;
        return size * (ulong)Metadata.Acquisition.FrameCount;
    }

    /// <inheritdoc />
    public ulong GetFlatSize()
    {
        // Uses the same per-region formula as GetSize, so both methods return the same value.
        ulong size = 0;
        foreach (var roi in Metadata.Image.Regions)
            size += (ulong)roi.Width * (ulong)roi.Height * 2;
        return size * (ulong)Metadata.Acquisition.FrameCount;
    }

    /// <inheritdoc />
    public ImageSequence CopyRange(double rangeStartTime, double rangeEndTime, bool setStartToZero)
    {
        // Converts times to frame indices by truncating: StartTime 10, SamplingTime 2, range 14 to
        // 20 gives frames 2 through 5, four frames in total.
        var zeroStart = (int)((rangeStartTime - StartTime) / SamplingTime);
        var zeroEnd = (int)((rangeEndTime - StartTime) / SamplingTime);
        if (zeroStart < 0)
            zeroStart = 0;
        // A range that starts at or after the last frame, or ends before it starts, returns an
        // empty full-image 16-bit sequence.
        if (zeroStart >= Count || zeroEnd < zeroStart)
            return New(Width, Height);
        if (zeroEnd >= Count - 1)
            zeroEnd = Count - 1;
        var metadata = Metadata.DeepCopy();
        var startDelay = metadata.Acquisition.StartDelay;
        // With setStartToZero, the new start delay is 0, or the gap before the recording if the
        // range begins earlier; without it, the range start time is used, and the original delay
        // is kept when the range begins before the recording.
        if (setStartToZero && StartTime <= rangeStartTime)
            startDelay = 0;
        else if (setStartToZero && StartTime > rangeStartTime)
            startDelay = StartTime - rangeStartTime;
        else if (!setStartToZero && StartTime <= rangeStartTime)
            startDelay = rangeStartTime;
        metadata.Acquisition = metadata.Acquisition with
        {
            StartDelay = startDelay,
            FrameCount = zeroEnd - zeroStart + 1
        };
        var sequence = FromMetadata(metadata);
        sequence.Background = Background.DeepCopy();
        sequence.ReferenceFrame = ReferenceFrame.DeepCopy();
        sequence.Mask.Overwrite(Mask.GetByteArray(Width, Height));
        for (var i = zeroStart; i <= zeroEnd; i++)
        {
            // Frames from a virtual source are added as the indexer returns them; in-memory frames
            // are deep-copied.
            if (this is VirtualImageSequence)
                sequence.Add(this[i]);
            else
                sequence.Add(this[i].DeepCopy());
        }

        return sequence;
    }

    /// <inheritdoc />
    public ImageSequence GetRange(int offset, int count, string name)
    {
        // Throws when the range falls outside 0..Count-1; for example, offset 8 with count 5 in a
        // 10-frame sequence gives last = 12 and throws.
        if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset));
        var last = offset + count - 1;
        if (last >= Count) throw new ArgumentOutOfRangeException(nameof(count));
        var metadata = Metadata.DeepCopy();
        metadata.Acquisition = metadata.Acquisition with
        {
            StartDelay = StartTime + (offset * SamplingTime),
            FrameCount = count
        };
        metadata.Id = Guid.NewGuid();
        metadata.Name = name;
        // Unlike CopyRange, the new sequence shares this sequence's background, reference, mask
        // and frame objects, and it gets a new Id and the given name.
        var sequence = new ImageSequence(metadata)
        {
            Background = Background,
            ReferenceFrame = ReferenceFrame,
            Mask = Mask,
        };
        for (var i = offset; i <= last; i++)
            sequence.Add(this[i]);
        return sequence;
    }

    /// <inheritdoc />
    public void UpdateMetadata(ImageSequenceMetadata newMetadata)
    {
        // Invalid metadata throws before anything changes; otherwise the object is swapped in
        // whole.
        if (!newMetadata.IsValid())
            throw new ArgumentException("New metadata is invalid.");
        Metadata = newMetadata;
        // Name already equals the new metadata's name, so this assignment returns early; the final
        // OnPropertyChanged call notifies the UI after the swap.
        Name = Metadata.Name;
        Tags = Metadata.Tags;
        DateModified = DateTime.Now;
        OnPropertyChanged("");
    }
}

public record ImageStats
{
    public static ImageStats FromFrame(Frame frame)
    {
        var dataSpan = new ReadOnlySpan<ushort>(frame.Pixels);
        var width = frame.Width;
        double sum = 0;
        var count = 0;
        ushort value;
        // Min starts at the ushort maximum and max at zero, so the first pixel read sets both.
        ushort min = 65535;
        ushort max = 0;
        foreach (var region in frame.Regions)
        {
            var yMax = region.Y + region.Height;
            var xMax = region.X + region.Width;
            for (var i = region.Y; i < yMax; i++)
            {
                for (var j = region.X; j < xMax; j++)
                {
                    value = dataSpan[i * width + j];
                    if (value > max) max = value;
                    if (value < min) min = value;
                    sum += value;
                    count++;
                }
            }
        }

        // With no region pixels, count is 0, so Mean is NaN, Min stays 65535 and Max stays 0.
        return new ImageStats
        {
            Mean = sum / count,
            Max = max,
            Min = min,
            Count = count
        };
    }

    public int Count { get; init; }

    public double Mean { get; init; }

    public ushort Min { get; init; }

    public ushort Max { get; init; }
}
