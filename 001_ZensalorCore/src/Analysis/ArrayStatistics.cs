namespace Zensalor.Core.Analysis
{
    /// <summary>
    /// Represents summary statistics calculated from array data.
    /// </summary>
    public class ArrayStatistics : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayStatistics"/> class using the provided data.
        /// </summary>
        /// <param name="count">The number of data points.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="mean">The mean value.</param>
        /// <param name="stdDev">The standard deviation.</param>
        /// <param name="description">A description of the data.</param>
        private ArrayStatistics(int count, double min, double max, double mean, double stdDev, string description = "")
        {
            // Always set through this constructor, so the float and ushort overloads reach the
            // same double-typed properties as the double one.
            Count = count;
            Min = min;
            Max = max;
            Mean = mean;
            StdDev = stdDev;
            Description = description;
        }

        /// <summary>
        /// Returns a new instance of the <see cref="ArrayStatistics"/> class using the provided data.
        /// </summary>
        /// <param name="data">The data to calculate the statistics from.</param>
        /// <param name="description">A description of the data.</param>
        public static ArrayStatistics Calculate(ReadOnlySpan<float> data, string description = "")
        {
            // Capacity is the raw length; fewer items are added when NaN or infinite values are
            // skipped, so Count can be smaller than data.Length.
            List<double> values = new(data.Length);
            float min = float.MaxValue;
            float max = float.MinValue;
            double sum = 0;
            foreach (float d in data)
            {
                // NaN and infinities are dropped before min, max and sum so one bad sample cannot
                // make every statistic NaN or infinite.
                if (!float.IsNaN(d) && !float.IsInfinity(d))
                {
                    values.Add(d);
                    if (d < min)
                    {
                        min = d;
                    }

                    if (d > max)
                    {
                        max = d;
                    }

                    // Summing in double keeps large float arrays from losing precision in the
                    // running total.
                    sum += d;
                }
            }

            if (values.Count > 0)
            {
                // Uses the list's backing array directly instead of copying it to a new array.
                Span<double> valueSpan = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(values);
                double mean = sum / values.Count;
                // Population deviation (divide by N), measured around the mean of only the finite
                // values.
                double stdDev = Statistics.StdDev(valueSpan, mean);
                return new ArrayStatistics(values.Count, min, max, mean, stdDev, description);
            }
            else
            {
                // With no finite values every statistic is 0 here, while the ushort overload
                // reports NaN; callers comparing the two must allow for that difference.
                return new ArrayStatistics(0, 0, 0, 0, 0, description);
            }
        }

        /// <summary>
        /// Returns a new instance of the <see cref="ArrayStatistics"/> class using the provided data.
        /// </summary>
        /// <param name="data">The data to calculate the statistics from.</param>
        /// <param name="description">A description of the data.</param>
        public static ArrayStatistics Calculate(ReadOnlySpan<double> data, string description = "")
        {
            // No finite value is dropped silently: Count reports only the values kept.
            List<double> values = new();
            double min = double.MaxValue;
            double max = double.MinValue;
            double sum = 0;
            foreach (double d in data)
            {
                if (!double.IsNaN(d) && !double.IsInfinity(d))
                {
                    values.Add(d);
                    if (d < min)
                    {
                        min = d;
                    }

                    if (d > max)
                    {
                        max = d;
                    }

                    sum += d;
                }
            }

            if (values.Count > 0)
            {
                Span<double> valueSpan = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(values);
                double mean = sum / values.Count;
                double stdDev = Statistics.StdDev(valueSpan, mean);
                return new ArrayStatistics(values.Count, min, max, mean, stdDev, description);
            }
            else
            {
                return new ArrayStatistics(0, 0, 0, 0, 0, description);
            }
        }

        /// <summary>
        /// Returns a new instance of the <see cref="ArrayStatistics"/> class using the provided data.
        /// </summary>
        /// <param name="data">The data to calculate the statistics from.</param>
        /// <param name="description">A description of the data.</param>
        public static ArrayStatistics Calculate(ReadOnlySpan<ushort> data, string description = "")
        {
            // ushort has no NaN or infinity, so every element counts and Count always equals
            // data.Length.
            if (data.Length > 0)
            {
                double[] values = new double[data.Length];
                // Starts at the type's extreme values so the first sample always replaces both.
                ushort min = 65535;
                ushort max = 0;
                double sum = 0;
                for (int i = 0; i < data.Length; i++)
                {
                    ushort d = data[i];
                    if (d < min)
                    {
                        min = d;
                    }

                    if (d > max)
                    {
                        max = d;
                    }

                    sum += d;
                    values[i] = d;
                }

                double mean = sum / data.Length;
                double stdDev = Statistics.StdDev(values.AsSpan(), mean);
                return new ArrayStatistics(data.Length, min, max, mean, stdDev, description);
            }
            else
            {
                // Empty input gives NaN statistics rather than the zeros the float and double
                // overloads return.
                return new ArrayStatistics(0, double.NaN, double.NaN, double.NaN, double.NaN, description);
            }
        }

        /// <summary>
        /// Gets the number of data points.
        /// </summary>
        public int Count { get; init; }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        public double Min { get; init; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public double Max { get; init; }

        /// <summary>
        /// Gets the mean value.
        /// </summary>
        public double Mean { get; init; }

        /// <summary>
        /// Gets the standard deviation.
        /// </summary>
        public double StdDev { get; init; }

        /// <summary>
        /// Gets a description of the data.
        /// </summary>
        public string Description { get; init; }
    }
}
