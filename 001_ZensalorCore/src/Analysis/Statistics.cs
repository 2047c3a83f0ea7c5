/*
 * Static helpers for median, quartiles, mean and standard deviation over double, float and ushort
 * data. The NaN-suffixed overloads skip NaN values and return NaN when none remain; the plain
 * overloads include every value. StdDev does not compute a mean itself: the caller computes one
 * first and passes it in, as ArrayStatistics.Calculate does with its running sum divided by the
 * count. Every StdDev overload gives the population deviation, dividing by the number of values
 * rather than one less.
 */
namespace Zensalor.Core.Analysis
{
    /// <summary>
    /// Provides utility methods for probability and statistics.
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// NaN values are removed before sorting, and the element at Length / 2 is returned. For an
        /// even count this is the upper of the two middle values: {4, 1, 3, 2} sorts to {1, 2, 3,
        /// 4}, and index 2 gives 3. An empty or all-NaN input indexes an empty array and throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static double Median(IEnumerable<double> data)
        {
            double[] dataSorted = data.Where(i => !double.IsNaN(i)).OrderBy(i => i).ToArray();
            return dataSorted[dataSorted.Length / 2];
        }

        /// <summary>
        /// Nothing is filtered, so a single NaN makes the result NaN. An empty span gives 0 / 0,
        /// which is NaN.
        /// </summary>
        public static double Mean(ReadOnlySpan<double> data)
        {
            double mean = 0;
            for (int i = 0; i < data.Length; i++)
            {
                mean += data[i];
            }

            return mean / data.Length;
        }

        /// <summary>
        /// Only NaN is skipped, so an infinite value still reaches the sum.
        /// </summary>
        public static double MeanNaN(ReadOnlySpan<double> data)
        {
            double mean = 0;
            int count = 0;
            foreach (var item in data)
            {
                if (!double.IsNaN(item))
                {
                    mean += item;
                    count++;
                }
            }

            if (count > 0)
            {
                return mean / count;
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Sum of squared deviations divided by the length. For example {1, 3} with mean 2 gives
        /// sqrt((1 + 1) / 2) = 1. An empty span gives NaN.
        /// </summary>
        public static double StdDev(ReadOnlySpan<double> data, double mean)
        {
            double sd = 0.0;
            foreach (double d in data)
            {
                sd += Math.Pow(d - mean, 2.0);
            }

            return Math.Sqrt(sd / data.Length);
        }

        /// <summary>
        /// Divides by the count of non-NaN values, so the mean passed in should come from the same
        /// values, such as the result of MeanNaN.
        /// </summary>
        public static double StdDevNaN(ReadOnlySpan<double> data, double mean)
        {
            double sd = 0.0;
            int count = 0;
            foreach (double d in data)
            {
                if (!double.IsNaN(d))
                {
                    sd += Math.Pow(d - mean, 2.0);
                    count++;
                }
            }

            if (count > 0)
            {
                return Math.Sqrt(sd / count);
            }
            else
            {
                return double.NaN;
            }
        }

        public static float Median(IEnumerable<float> data)
        {
            var dataSorted = from i in data
                             where !float.IsNaN(i)
                             orderby i
                             select i;
            float[] result = dataSorted.ToArray();
            return result[result.Length / 2];
        }

        /// <summary>
        /// Uses nearest-rank indexes from integer division. For 8 values, q1, the median and q3 are
        /// taken at sorted indexes 2, 4 and 6. Fewer than 4 non-NaN values yield NaN for all three.
        /// </summary>
        public static (float q1, float median, float q3) Quartiles(IEnumerable<float> data)
        {
            var dataSorted = from i in data
                             where !float.IsNaN(i)
                             orderby i
                             select i;

            var sorted = dataSorted.ToArray();
            if (sorted.Length >= 4)
            {
                var q1 = sorted[sorted.Length / 4];
                var median = sorted[sorted.Length / 2];
                var q3 = sorted[(3 * sorted.Length) / 4];
                return (q1, median, q3);
            }
            else
            {
                return (float.NaN, float.NaN, float.NaN);
            }
        }

        /// <summary>
        /// Accumulates in float, so long spans lose more precision than the double overloads do.
        /// </summary>
        public static float Mean(ReadOnlySpan<float> data)
        {
            float mean = 0;
            foreach (float d in data)
            {
                mean += d;
            }

            return mean / data.Length;
        }

        public static float MeanNaN(ReadOnlySpan<float> data)
        {
            float mean = 0;
            int count = 0;
            foreach (var item in data)
            {
                if (!float.IsNaN(item))
                {
                    mean += item;
                    count++;
                }
            }

            if (count > 0)
            {
                return mean / count;
            }
            else
            {
                return float.NaN;
            }
        }

        /// <summary>
        /// d - mean is computed in float and only then widened to double for squaring.
        /// </summary>
        public static double StdDev(ReadOnlySpan<float> data, float mean)
        {
            double sd = 0.0;
            foreach (float d in data)
            {
                sd += Math.Pow(d - mean, 2.0);
            }

            return Math.Sqrt(sd / data.Length);
        }

        public static double StdDevNaN(ReadOnlySpan<float> data, double mean)
        {
            double sd = 0.0;
            int count = 0;
            foreach (var item in data)
            {
                if (!float.IsNaN(item))
                {
                    sd += Math.Pow(item - mean, 2.0);
                    count++;
                }
            }

            if (count > 0)
            {
                return Math.Sqrt(sd / count);
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// ushort has no NaN, so nothing is filtered. The upper-middle element is widened to
        /// double, and an empty input throws.
        /// </summary>
        public static double Median(IEnumerable<ushort> data)
        {
            var dataSorted = from i in data
                             orderby i
                             select i;
            ushort[] result = dataSorted.ToArray();
            return result[result.Length / 2];
        }

        public static double Mean(ReadOnlySpan<ushort> data)
        {
            double mean = 0;
            foreach (ushort i in data)
            {
                mean += i;
            }

            return mean / data.Length;
        }

        public static double StdDev(ReadOnlySpan<ushort> data, double mean)
        {
            double sd = 0.0;
            foreach (ushort i in data)
            {
                sd += Math.Pow(i - mean, 2.0);
            }

            return Math.Sqrt(sd / data.Length);
        }

        /// <summary>
        /// Same as the span overload but divides by data.Count.
        /// </summary>
        public static double StdDev(ICollection<ushort> data, double mean)
        {
            double sd = 0.0;
            foreach (ushort i in data)
            {
                sd += Math.Pow(i - mean, 2.0);
            }

            return Math.Sqrt(sd / data.Count);
        }
    }
}
