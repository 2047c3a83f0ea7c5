/*
 * Tests ImageSequence and FrameBlock on TestData sequences sampled every 1 ms. The tests cover
 * sizes and masks, per-pixel signals with their start times, deep copies against shared ranges,
 * time-based CopyRange, validation of added frames and metadata, and how FrameBlock fills a
 * caller's buffer.
 */
using Zensalor.Core;
using Zensalor.Core.Drawing;

namespace Zensalor.Tests;

public class SequenceTests
{
    [Fact]
    public void SequenceBuildsMaskSignalsAndCopies()
    {
        var sequence = TestData.Sequence(frameCount: 5);
        sequence.Metadata.Acquisition.StartDelay = 0.01;

        // The expected size is 4x4 pixels at 2 bytes over 5 frames.
        Assert.Equal(4 * 4 * 2 * 5ul, sequence.GetSize());
        // The mask is 255 in columns 2 to 5 and 0 in columns 0 and 1.
        Assert.Equal(Enumerable.Range(0, 24).Select(i => TestData.Inside(i) ? (byte)255 : (byte)0), sequence.Mask.GetByteArray());
        var signal = sequence.GetSignal(4, 1);
        // Pixel (4, 1) has index 10, giving 1000 + 100f + 10 for each frame.
        Assert.Equal([1010, 1110, 1210, 1310, 1410], signal.Points);
        // The baseline 510 is the reference frame's 500 + 10 at that pixel.
        Assert.Equal(510, signal.Baseline);
        var part = sequence.GetSignal(4, 1, 2, 3);
        Assert.Equal([1210, 1310], part.Points);
        // The signal starts at frame 2: 0.01 s delay + 2 * 0.001 s.
        Assert.Equal(0.01 + 2 * 0.001, part.StartTime, 12);

        var copy = sequence.DeepCopy();
        Assert.NotSame(sequence[0], copy[0]);
        TestData.AssertSameFrames(sequence.ToList(), copy.ToList());
        Assert.NotSame(sequence.Mask, copy.Mask);
        Assert.Equal(sequence.Mask.GetByteArray(), copy.Mask.GetByteArray());
        copy.RegionsOfInterest.Add(new Zensalor.Core.Analysis.Point2D(1, 1));
        Assert.Empty(sequence.RegionsOfInterest);

        var range = sequence.GetRange(1, 3, "part");
        Assert.Equal(("part", 3, 0.011), (range.Name, range.Count, range.StartTime));
        Assert.Same(sequence[1], range[0]);
    }

    [Fact]
    public void AddChecksSizeAndBitDepthAndDefaultsCopyTheFirstFrame()
    {
        var sequence = ImageSequence.New(4, 2, 12);
        // The empty sequence's background is 16-bit even though the sequence is 12-bit.
        Assert.Equal((4, 2, 16), (sequence.Background.Width, sequence.Background.Height, sequence.Background.BitDepth));
        Assert.All(sequence.Mask.GetByteArray(), b => Assert.Equal(255, b));
        Assert.Throws<ArgumentException>(() => sequence.Add(new EmptyFrame(4, 3, 12)));
        Assert.Throws<ArgumentException>(() => sequence.Add(new EmptyFrame(4, 2, 14)));

        var withFrames = ImageSequence.New(2, 1, 12);
        var first = new Frame([7, 8], 12, 2, 1);
        withFrames.Add(first);
        Assert.Equal([7, 8], withFrames.ReferenceFrame.Pixels);
        // The background gets its own copy of the first frame's pixels.
        Assert.NotSame(first.Pixels, withFrames.Background.Pixels);
        Assert.Throws<ArgumentException>(() => withFrames.Background = new EmptyFrame(2, 1, 16));
        withFrames.AddRange([first, first]);
        // 2 pixels * 2 bytes * 3 frames.
        Assert.Equal(2 * 2 * 3ul, withFrames.GetSize());
    }

    [Theory]
    // Frames at 0, 1, ... 4 ms after a start delay of 2 ms.
    [InlineData(3.5, 5.9, true, 1, 3, 0.0)]
    [InlineData(0.0, 3.0, true, 0, 1, 2.0)]
    [InlineData(3.5, 5.9, false, 1, 3, 3.5)]
    [InlineData(0.0, 3.0, false, 0, 1, 2.0)]
    [InlineData(0.0, 100, false, 0, 4, 2.0)]
    public void CopyRangeTurnsTimesIntoFramesAndStartDelays(double from, double to, bool startAtZero, int first, int last, double delay)
    {
        var sequence = TestData.Sequence(frameCount: 5);
        sequence.Metadata.Image.SamplingTime = 1;
        sequence.Metadata.Acquisition.StartDelay = 2;

        var copy = sequence.CopyRange(from, to, startAtZero);
        Assert.Equal(last - first + 1, copy.Count);
        Assert.Equal(sequence[first].Pixels, copy[0].Pixels);
        Assert.NotSame(sequence[first], copy[0]);
        Assert.Equal(delay, copy.StartTime);
        Assert.Equal(sequence.Mask.GetByteArray(), copy.Mask.GetByteArray());
    }

    [Fact]
    public void RangesOutsideTheSequenceAreEmptyOrRefused()
    {
        var sequence = TestData.Sequence(frameCount: 3);
        // 1 to 2 seconds lies past three 1 ms frames, and a from later than to also gives an empty
        // copy.
        Assert.Empty(sequence.CopyRange(1, 2, true));
        Assert.Empty(sequence.CopyRange(0.002, 0.001, true));
        Assert.Throws<ArgumentOutOfRangeException>(() => sequence.GetRange(-1, 1, "x"));
        // With three frames, a start of 1 and a 3 asks for frames past the end.
        Assert.Throws<ArgumentOutOfRangeException>(() => sequence.GetRange(1, 3, "x"));

        var invalid = sequence.Metadata.DeepCopy();
        // A region at x 4 with width 4 reaches column 8 of a 6-wide image.
        invalid.Image.Regions = [new Rectangle(4, 0, 4, 4)];
        Assert.Throws<ArgumentException>(() => sequence.UpdateMetadata(invalid));
        var renamed = sequence.Metadata.DeepCopy();
        renamed.Name = "renamed";
        sequence.UpdateMetadata(renamed);
        Assert.Equal("renamed", sequence.Name);
    }

    [Fact]
    public void FrameBlockSignalsFollowTheFrames()
    {
        var sequence = TestData.Sequence(frameCount: 3);
        var block = new FrameBlock(sequence, TestData.Width, TestData.Height, 14, 0.5, 1, "block");
        var signal = block.GetSignal(2, 0);
        // Pixel (2, 0) has index 2. The name, the 0.5 sampling time and the start time 1 come from
        // the FrameBlock constructor.
        Assert.Equal([1002, 1102, 1202], signal.Points);
        Assert.Equal(("block (2,0)", 0.5, 1.0), (signal.Name, signal.SamplingTime, signal.StartTime));
        var buffer = new ushort[3];
        block.GetSignal(2, 0, 1, 3, buffer);
        // Buffer slot 0 keeps its 0, and frames 1 and 2 land in slots 1 and 2.
        Assert.Equal([0, 1102, 1202], buffer);
    }
}
