using Zensalor.Core.Drawing;
using System.Text;

namespace Zensalor.Core.Analysis
{
    /// <summary>
    /// Represents a single bin in a histogram.
    /// </summary>
    /// <param name="Min">The lower boundary of the bin.</param>
    /// <param name="Max">The upper boundary of the bin.</param>
    /// <param name="Count">The number of values in this bin.</param>
    public record Bin(double Min, double Max, int Count);

    /// <summary>
    /// Represents the results of creating a histogram.
    /// </summary>
    public class Histogram
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Histogram"/> class.
        /// </summary>
        /// <param name="counts">The counts for each bin.</param>
        /// <param name="min">The minimum value of the range.</param>
        /// <param name="binSize">The size of each bin.</param>
        public Histogram(int[] counts, double min, double binSize)
        {
            // Bins here always start at min and step by binSize; SampleCount is the sum of all
            // counts, including any out-of-range values already excluded by the caller.
            Bins = CreateBins(min, binSize, counts);
            BinSize = binSize;
            SampleCount = counts.Sum();
            Units = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Histogram"/> class using pre-created bins.
        /// </summary>
        /// <param name="bins">The histogram bins.</param>
        /// <param name="binSize">The width of each bin.</param>
        public Histogram(IReadOnlyList<Bin> bins, double binSize)
        {
            Bins = bins;
            BinSize = binSize;
            // SampleCount is taken from the bins, so it equals the number of values actually
            // placed, not the number passed in.
            SampleCount = Bins.Select(b => b.Count).Sum();
            Units = string.Empty;
        }

        /// <summary>
        /// Creates a histogram from a <see cref="Frame"/> using a specified number of bins with the exact same range as the bitdepth.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="binCount">The number of bins to create.</param>
        /// <param name="mask">An optional image mask. Any values with 0 in the mask image will not be included in the resulting histogram.</param>
        public static Histogram FromBinCount(Frame frame, int binCount, byte[] mask = null)
        {
            int[] counts = new int[binCount];

            // Bins span 0 to SaturationValue inclusive, so max + 1 values are divided across
            // binCount bins.
            var max = frame.SaturationValue;
            // Rounded up so the top value still maps inside the array, e.g. 4096 values over 100
            // bins gives binSize 41 and 4095 / 41 = 99.
            int binSize = (int)Math.Ceiling((max + 1d) / binCount);

            var pixels = new ReadOnlySpan<ushort>(frame.Pixels);

            if (mask != null)
            {
                var maskSpan = new ReadOnlySpan<byte>(mask);
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Mask and pixel arrays are walked with one index, so the mask must be at
                    // least as long as Pixels; pixels above saturation are skipped to keep the
                    // index in range.
                    if (maskSpan[i] > 0 && pixels[i] <= max)
                    {
                        counts[pixels[i] / binSize]++;
                    }
                }

                return new Histogram(counts, 0, binSize);
            }
            else
            {
                // Without a mask only pixels inside frame.Regions are counted; a pixel in
                // overlapping regions is counted once per region.
                foreach (Drawing.Rectangle rect in frame.Regions)
                {
                    for (int y = rect.Y; y < rect.Y + rect.Height; y++)
                    {
                        for (int x = rect.X; x < rect.X + rect.Width; x++)
                        {
                            // Row-major indexing: row y starts at y * Width.
                            int val = frame.Pixels[(y * frame.Width) + x];
                            if (val <= max)
                            {
                                counts[val / binSize]++;
                            }
                        }
                    }
                }

                return new Histogram(counts, 0, binSize);
            }
        }

        /// <summary>
        /// Creates a <see cref="Histogram"/> given array of values and a maximum bin count.
        /// </summary>
        /// <param name="values">The values to create the histogram from.</param>
        /// <param name="maxBinCount">The maximum number of bins to use.</param>
        /// <param name="units">The units of measure used in the values.</param>
        public static Histogram Create(double[] values, int maxBinCount, string units = null)
        {
            // NaN and infinities are removed first, as they would corrupt min, max and the bin
            // index.
            values = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToArray();

            if (values.Length == 0)
            {
                return Empty;
            }

            var (minVal, maxVal) = values.GetMinMax();
            var min = minVal;
            var max = maxVal;
            var range = max - min;

            // handle case where all values are equal, return a single bin
            if (range == 0.0)
            {
                // Equal values give one bin from negative to positive infinity, with BinSize set
                // to infinity.
                return new Histogram(new[] { new Bin(double.NegativeInfinity, double.PositiveInfinity, values.Length) }, double.PositiveInfinity);
            }

            // start with a small bin size and grow it by powers of ten until the bin count fits
            int exp = -9;
            var binSize = Math.Pow(10, exp);
            // Bin size is the smallest power of ten from 1e-9 up that gives at most maxBinCount
            // bins, e.g. range 37 with 10 bins gives binSize 10.
            while (range / binSize > maxBinCount)
            {
                binSize = Math.Pow(10, ++exp);
            }

            // ensure that bin size results in even bin range
            min -= min % binSize;
            if (min > minVal)
            {
                min -= binSize;
            }

            // Always adds at least part of a bin, so an exact multiple still moves up by a full
            // bin and the largest value falls inside the last bin, not on its edge.
            max += (binSize - (max % binSize));
            range = max - min; // range is now even multiple of bin size

            // calculate the number of bins
            var binCount = (int)Math.Ceiling(range / binSize);
            int[] counts = new int[binCount];

            CountValues(values, min, range, counts);

            // A null units value becomes an empty string, so Units is never null.
            return new Histogram(CreateBins(min, binSize, counts), binSize) { Units = units != null ? units : string.Empty };
        }

        /// <summary>
        /// Creates a <see cref="Histogram"/> given array of values and a maximum bin count.
        /// </summary>
        /// <param name="values">The values to create the histogram from.</param>
        /// <param name="maxBinCount">The maximum number of bins to use.</param>
        /// <param name="units">The units of measure used in the values.</param>
        public static Histogram Create(float[] values, int maxBinCount, string units = null)
        {
            // Same as the double overload; values are widened to double before snapping the range.
            values = values.Where(v => !float.IsNaN(v) && !float.IsInfinity(v)).ToArray();

            if (values.Length == 0)
            {
                return Empty;
            }

            var (minVal, maxVal) = values.GetMinMax();
            double min = minVal;
            double max = maxVal;
            var range = max - min;

            // handle case where all values are equal, return a single bin
            if (range == 0.0)
            {
                return new Histogram(new[] { new Bin(double.NegativeInfinity, double.PositiveInfinity, values.Length) }, double.PositiveInfinity);
            }

            // start with a small bin size and grow it by powers of ten until the bin count fits
            int exp = -9;
            var binSize = Math.Pow(10, exp);
            while (range / binSize > maxBinCount)
            {
                binSize = Math.Pow(10, ++exp);
            }

            // ensure that bin size results in even bin range
            min -= min % binSize;
            if (min > minVal)
            {
                min -= binSize;
            }

            max += (binSize - (max % binSize));
            range = max - min; // range is now even multiple of bin size

            // calculate the number of bins
            var binCount = (int)Math.Ceiling(range / binSize);
            int[] counts = new int[binCount];

            CountValues(values, min, range, counts);

            return new Histogram(CreateBins(min, binSize, counts), binSize) { Units = units != null ? units : string.Empty };
        }

        /// <summary>
        /// Creates a human-readable string representation that is valid for importing as a CSV file.
        /// </summary>
        public string ToCsv()
        {
            var builder = new StringBuilder();
            builder.AppendLine("Bin, Low, High, Count");
            for (int i = 0; i < this.Bins.Count; i++)
            {
                var bin = this.Bins[i];
                // Values are written in the invariant culture, so a decimal comma can't add columns.
                builder.AppendLine(FormattableString.Invariant($"{i},{bin.Min},{bin.Max},{bin.Count}"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets the histogram with no values.
        /// </summary>
        public static Histogram Empty => new Histogram(new int[1], 0, 1);

        /// <summary>
        /// Gets the width of the histogram bins.
        /// </summary>
        public double BinSize { get; }

        /// <summary>
        /// Gets the total number of samples in the histogram.
        /// </summary>
        public int SampleCount { get; }

        /// <summary>
        /// Gets the minimum value in the histogram range.
        /// </summary>
        public double Min => Bins[0].Min;

        /// <summary>
        /// Gets the maximum value in the histogram range.
        /// </summary>
        public double Max
        {
            get
            {
                return Bins[Bins.Count - 1].Max;
            }
        }

        /// <summary>
        /// Gets the bins of this histogram.
        /// </summary>
        public IReadOnlyList<Bin> Bins { get; }

        /// <summary>
        /// Gets the units used to measure the values in this histogram.
        /// </summary>
        public string Units { get; init; }

        private static void CountValues(double[] values, double min, double range, int[] counts)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // The position is scaled by the range instead of divided by binSize; values that
                // round past either end are counted in the end bin.
                var bin = (int)(((values[i] - min) / range) * counts.Length);
                counts[Math.Clamp(bin, 0, counts.Length - 1)]++;
            }
        }

        private static void CountValues(float[] values, double min, double range, int[] counts)
        {
            for (int i = 0; i < values.Length; i++)
            {
                var bin = (int)(((values[i] - min) / range) * counts.Length);
                counts[Math.Clamp(bin, 0, counts.Length - 1)]++;
            }
        }

        private static List<Bin> CreateBins(double min, double binSize, int[] counts)
        {
            List<Bin> bins = new();
            for (int i = 0; i < counts.Length; i++)
            {
                // Rounding to 9 places, the finest bin size Create uses, hides floating-point
                // noise in the bin edges, e.g. 0.30000000000000004 becomes 0.3.
                var low = Math.Round((i * binSize) + min, 9);
                var high = Math.Round(((i + 1) * binSize) + min, 9);
                bins.Add(new Bin(low, high, counts[i]));
            }

            return bins;
        }
    }
}
