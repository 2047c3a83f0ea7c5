using Zensalor.Core;
using Zensalor.Core.Drawing;

namespace Zensalor.Tests;

public class FrameTests
{
    [Fact]
    public void RegionStatsPixelsAndViewsFollowTheFrame()
    {
        // 4x2, 12-bit; the region covers the right half of both rows.
        ushort[] pixels = [0, 16, 32, 48, 4095, 160, 320, 640];
        var frame = new Frame(pixels, 12, 4, 2, [new Rectangle(2, 0, 2, 2)]);

        Assert.Equal(32, frame.MinValue);
        Assert.Equal(640, frame.MaxValue);
        Assert.Equal((32 + 48 + 320 + 640) / 4.0, frame.MeanValue);
        Assert.Equal(640, frame.GetPixel(10, 10));
        Assert.Equal((0 + 16 + 4095 + 160) / 4.0, frame.GetPixelAvg(0, 0, 3));
        Assert.Equal([0, 1, 2, 3, 255, 10, 20, 40], frame.Get8bppArray());
        Assert.Equal(pixels.Select(p => (ushort)(p << 4)), frame.ShiftBits(16).Pixels);
        Assert.Equal(pixels, Frame.FromBase64(frame.ToBase64()).Pixels);
        Assert.Equal("0,16,32,48,\n4095,160,320,640,\n", frame.ToCsv());
    }
}
