using Zensalor.Core;
using Zensalor.Core.Drawing;

namespace Zensalor.Tests;

/// <summary>
/// Small sequences and a temporary folder the file tests write to.
/// </summary>
internal sealed class TempFolder : IDisposable
{
    public TempFolder()
    {
        Path = Directory.CreateTempSubdirectory("zensalor").FullName;
    }

    public string Path { get; }

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, true);
}

internal static class TestData
{
    public const int Width = 6;
    public const int Height = 4;
    public static readonly Rectangle Region = new(2, 0, 4, 4);

    /// <summary>
    /// A 6x4 sequence sampled every millisecond. Frame f holds 1000 + 100f + i inside the region and
    /// the background outside it; background and reference differ from every frame.
    /// </summary>
    public static ImageSequence Sequence(int frameCount = 3, int bitDepth = 14)
    {
        var metadata = new ImageSequenceMetadata
        {
            Name = "seq",
            Image = new CameraInfo { Width = Width, Height = Height, BitDepth = bitDepth, SamplingTime = 0.001, Regions = [Region] }
        };
        var sequence = ImageSequence.FromMetadata(metadata);
        var background = Pixels(i => (ushort)(10 + i));
        for (var f = 0; f < frameCount; f++)
        {
            var frame = Pixels(i => Inside(i) ? (ushort)(1000 + 100 * f + i) : background[i]);
            sequence.Add(new Frame(frame, bitDepth, Width, Height, [Region]));
        }
        sequence.Background = new Frame(background, bitDepth, Width, Height);
        sequence.ReferenceFrame = new Frame(Pixels(i => (ushort)(500 + i)), bitDepth, Width, Height);
        return sequence;
    }

    public static bool Inside(int i) => i % Width >= Region.X;

    private static ushort[] Pixels(Func<int, ushort> value) =>
        Enumerable.Range(0, Width * Height).Select(value).ToArray();

    public static void AssertSameFrames(IReadOnlyList<Frame> expected, IReadOnlyList<Frame> actual)
    {
        Assert.Equal(expected.Count, actual.Count);
        for (var i = 0; i < expected.Count; i++)
            Assert.Equal(expected[i].Pixels, actual[i].Pixels);
    }
}
