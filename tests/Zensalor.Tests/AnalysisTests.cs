/*
 * xUnit tests that pin down how histograms, ArrayStatistics and the two Statistics classes treat
 * masks, regions, NaN, infinities and empty input.
 */
using Zensalor.Core;
using Zensalor.Core.Analysis;
using Stats = Zensalor.Core.Analysis.Statistics;

namespace Zensalor.Tests;

public class AnalysisTests
{
    [Fact]
    public void FrameHistogramCountsTheRegionsOrTheMask()
    {
        // 8-bit frame, 4 bins of 64 values.
        var frame = new Frame([0, 63, 64, 200, 255, 10], 8, 3, 2, [new Zensalor.Core.Drawing.Rectangle(0, 0, 2, 2)]);
        // The region (0,0,2,2) on a 3-wide frame covers indices 0, 1, 3 and 4: values 0 and 63
        // fall in bin 0, and 200 and 255 fall in bin 3. The range runs to 256 for 8 bits.
        var histogram = Histogram.FromBinCount(frame, 4);
        Assert.Equal([2, 0, 0, 2], histogram.Bins.Select(b => b.Count));
        Assert.Equal((0.0, 256.0, 64.0, 4), (histogram.Min, histogram.Max, histogram.BinSize, histogram.SampleCount));

        // The mask replaces the region: nonzero entries pick 63, 64, 200 and 10, including two
        // pixels outside the region, which gives [2, 1, 0, 1].
        var masked = Histogram.FromBinCount(frame, 4, [0, 1, 1, 1, 0, 1]);
        Assert.Equal([2, 1, 0, 1], masked.Bins.Select(b => b.Count));
        Assert.Equal("Bin, Low, High, Count\n0,0,64,2\n1,64,128,1\n2,128,192,0\n3,192,256,1\n", masked.ToCsv().Replace("\r", ""));
    }

    [Fact]
    public void ValueHistogramsPickPowerOfTenBins()
    {
        // NaN is dropped, which leaves 4 samples from 3 to 40. The bins come out 10 wide, and
        // their lows are multiples of 10 starting at 0.
        var histogram = Histogram.Create([3, 12, 17, double.NaN, 40], 10, "mm");
        Assert.Equal(10, histogram.BinSize);
        Assert.Equal([(0.0, 1), (10.0, 2), (20.0, 0), (30.0, 0), (40.0, 1)], histogram.Bins.Select(b => (b.Min, b.Count)));
        Assert.Equal(("mm", 4), (histogram.Units, histogram.SampleCount));

        // Infinity is dropped; a 0.5 range over 5 bins gives 0.1.
        var floats = Histogram.Create([0.25f, 0.5f, 0.75f, float.PositiveInfinity], 5);
        Assert.Equal(0.1, floats.BinSize, 12);
        Assert.Equal(3, floats.SampleCount);
        Assert.Equal((3, 3), (Histogram.Create([0.5, 0.75, 1.0], 10).SampleCount, Histogram.Create([2f, 2.5f, 3f], 10).SampleCount));

        // When all values are equal, there is one unbounded bin holding every sample.
        var single = Histogram.Create([5.0, 5.0], 10);
        var bin = Assert.Single(single.Bins);
        Assert.Equal((double.NegativeInfinity, double.PositiveInfinity, 2), (bin.Min, bin.Max, bin.Count));
        Assert.Single(Histogram.Create(Array.Empty<float>(), 10).Bins);
        Assert.Equal(0, Histogram.Create([double.NaN], 10).SampleCount);
    }

    [Fact]
    public void ArrayStatisticsSkipNonNumbersAndHandleEmptyInput()
    {
        // NaN and -Infinity are skipped, leaving 2 and 4: mean 3, population deviation 1.
        var floats = ArrayStatistics.Calculate([2f, float.NaN, 4f, float.NegativeInfinity], "f");
        Assert.Equal((2, 2.0, 4.0, 3.0, 1.0, "f"), (floats.Count, floats.Min, floats.Max, floats.Mean, floats.StdDev, floats.Description));
        var doubles = ArrayStatistics.Calculate([1.0, 2, 3, 4, double.NaN]);
        // For 1 to 4, the mean is 2.5 and the population variance is 1.25.
        Assert.Equal((4, 2.5, Math.Sqrt(1.25)), (doubles.Count, doubles.Mean, doubles.StdDev));
        var shorts = ArrayStatistics.Calculate([(ushort)10, 20, 60]);
        Assert.Equal((3, 10.0, 60.0, 30.0), (shorts.Count, shorts.Min, shorts.Max, shorts.Mean));

        // Empty input counts 0, and all-NaN floats give mean 0, yet empty ushort input gives mean
        // NaN.
        Assert.Equal((0, 0.0), (ArrayStatistics.Calculate(ReadOnlySpan<double>.Empty).Count, ArrayStatistics.Calculate([float.NaN]).Mean));
        Assert.True(double.IsNaN(ArrayStatistics.Calculate(ReadOnlySpan<ushort>.Empty).Mean));
    }

    [Fact]
    public void StatisticsTakeTheUpperMedianAndPopulationDeviation()
    {
        // NaN is dropped and the sorted 1,2,3,4 yields the upper middle value, 3.
        Assert.Equal(3, Stats.Median([4.0, 1, double.NaN, 3, 2]));
        Assert.Equal(3, Core.Statistics.Median([4.0, 1, 3, 2]));
        Assert.Equal(20, Core.Statistics.Median(new ushort[] { 30, 10, 20 }));
        Assert.Equal(2.5, Stats.MeanNaN([1.0, double.NaN, 4]));
        // Mean propagates NaN; MeanNaN skips it.
        Assert.True(double.IsNaN(Stats.Mean([1.0, double.NaN])));
        Assert.True(double.IsNaN(Stats.MeanNaN([double.NaN])));
        // With 3 as the second argument, the deviations of 2 and 4 are ±1, so the result is 1.
        Assert.Equal(1, Stats.StdDevNaN([2.0, double.NaN, 4], 3));
        Assert.Equal(1, Core.Statistics.StdDev([2.0, 4.0], 3));
        Assert.Equal(2.5, Core.Statistics.Mean(new ushort[] { 2, 3 }));
        // NaN is skipped, so 1 to 4 gives (2, 3, 4); for three values, the median element comes
        // back as NaN.
        Assert.Equal((2f, 3f, 4f), Stats.Quartiles([4f, 1f, 3f, 2f, float.NaN]));
        Assert.True(float.IsNaN(Stats.Quartiles([1f, 2f, 3f]).median));
    }
}
