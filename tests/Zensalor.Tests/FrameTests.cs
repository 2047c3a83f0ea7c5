/*
 * Checks Frame, which holds 16-bit pixels with a bit depth, a size and optional regions. The tests
 * cover region statistics, pixel lookups, bit shifting and 8-bit views with and without gain, and
 * copies of region pixels into caller buffers. Each expected value follows from the pixel arrays
 * given in the test.
 */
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
        // Min, max and mean cover only the region pixels 32, 48, 320 and 640. GetPixel(10, 10)
        // lies outside the frame and yields 640, the value at (3, 1).
        var frame = new Frame(pixels, 12, 4, 2, [new Rectangle(2, 0, 2, 2)]);

        Assert.Equal(32, frame.MinValue);
        Assert.Equal(640, frame.MaxValue);
        Assert.Equal((32 + 48 + 320 + 640) / 4.0, frame.MeanValue);
        Assert.Equal(640, frame.GetPixel(10, 10));
        Assert.Equal((0 + 16 + 4095 + 160) / 4.0, frame.GetPixelAvg(0, 0, 3));
        // The 8-bit view drops the low 4 of 12 bits: 16 becomes 1, 4095 becomes 255 and 160
        // becomes 10.
        Assert.Equal([0, 1, 2, 3, 255, 10, 20, 40], frame.Get8bppArray());
        // Raising the depth from 12 to 16 bits shifts each pixel left by 4.
        Assert.Equal(pixels.Select(p => (ushort)(p << 4)), frame.ShiftBits(16).Pixels);
        Assert.Equal(pixels, Frame.FromBase64(frame.ToBase64()).Pixels);
        Assert.Equal("0,16,32,48,\n4095,160,320,640,\n", frame.ToCsv());
    }
}

public class FrameRuleTests
{
    [Fact]
    public void ShiftBitsMovesBothWaysAndChecksTheDepth()
    {
        var frame = new Frame([0x0FFF, 0x0123], 12, 2, 1);
        // Lowering the depth from 12 to 8 bits shifts right by 4: 0x0FFF becomes 0xFF and 0x0123
        // becomes 0x12. The target depth must lie from 1 to 16.
        Assert.Equal([0xFF, 0x12], frame.ShiftBits(8).Pixels);
        Assert.Equal(8, frame.ShiftBits(8).BitDepth);
        Assert.Equal([0x0FFF, 0x0123], frame.ShiftBits(12).Pixels);
        Assert.Throws<ArgumentException>(() => frame.ShiftBits(0));
        Assert.Throws<ArgumentException>(() => frame.ShiftBits(17));
        // The scalar field is scaled up to 16 bits, so each 12-bit value is shifted left by 4.
        Assert.Equal([0xFFF0, 0x1230], frame.ToScalarField().GetValues());
    }

    [Fact]
    public void EightBitViewOfALongFrameMatchesShiftingEachPixel()
    {
        // 100 pixels: three vector strides of 32 and a scalar tail of 4.
        var pixels = Enumerable.Range(0, 100).Select(i => (ushort)(i * 655)).ToArray();
        var frame = new Frame(pixels, 16, 100, 1);
        // At 16 bits the 8-bit view keeps the high byte of each pixel.
        Assert.Equal(pixels.Select(p => (byte)(p >> 8)), frame.Get8bppArray());
    }

    [Fact]
    public void RegionCopiesTouchOnlyTheRegions()
    {
        ushort[] pixels = [256, 512, 768, 1024, 1280, 1536];
        // The region covers row 1, columns 1 and 2: pixel indices 4 and 5, with values 1280 and
        // 1536.
        var frame = new Frame(pixels, 16, 3, 2, [new Rectangle(1, 1, 2, 1)]);

        var bytes = Enumerable.Repeat((byte)7, 6).ToArray();
        frame.CopyRegionsAs8bpp(bytes);
        // Only region pixels are written, as value >> 8 (1280 gives 5, 1536 gives 6), and the
        // other bytes keep their 7.
        Assert.Equal([7, 7, 7, 7, 5, 6], bytes);

        var raw = new byte[12];
        frame.CopyRegions(raw);
        // The raw copy writes two little-endian bytes per pixel at index * 2, so 1280 = 0x0500
        // lands as 0, 5 at bytes 8 and 9. The buffer must hold all 12 bytes.
        Assert.Equal([0, 0, 0, 0, 0, 0, 0, 0, 0, 5, 0, 6], raw);
        Assert.Throws<ArgumentException>(() => frame.CopyRegions(new byte[11]));
    }

    [Fact]
    public void GainAndBipolarViewsClampToTheByteRange()
    {
        // 12-bit: saturation 4095, mid-scale 2047.
        var frame = new Frame([100, 300, 2047, 2147, 4000], 12, 5, 1);
        var buffer = new byte[5];
        frame.Get8bppArray(20, 50, false, buffer);
        // A 20 dB gain is a factor of 10 applied after subtracting the offset 50. So 100 gives 500
        // and 300 gives 2500, each then shifted right by 4, and larger results clamp to 255.
        Assert.Equal([(byte)(500 >> 4), (byte)(2500 >> 4), 255, 255, 255], buffer);
        frame.Get8bppArray(6.0206, 999, true, buffer);
        // In bipolar mode 6.0206 dB (a factor of 2) is applied around mid-scale 2047, and with
        // these numbers the offset plays no part. 2147 gives 2047 + 2 * 100 = 2247, while 100 and
        // 300 fall below 0 and clamp to 0.
        Assert.Equal([0, 0, 2047 >> 4, 2247 >> 4, 255], buffer);
        Assert.All(new EmptyFrame(2, 2).Pixels, p => Assert.Equal(0, p));
    }
}
