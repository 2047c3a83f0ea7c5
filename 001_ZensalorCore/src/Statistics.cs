/*
 * Basic summary statistics over double and ushort data: median, arithmetic mean and population
 * standard deviation, with each overload computing the same formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zensalor.Core
{
    public static class Statistics
    {
        /// <summary>
        /// Sorts a copy and takes the element at Length/2, so even-sized input yields the upper
        /// middle value; for example, {1,2,3,4} gives 3. Empty input throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static double Median(IEnumerable<double> data)
        {
            double[] sorted = data.OrderBy(i => i).ToArray();

            return sorted[sorted.Length / 2];
        }

        public static double Mean(double[] data)
        {
            double total = 0;
            for(int i = 0; i < data.Length; i++)
            {
                total += data[i];
            }

            // Empty input gives 0/0, which is NaN.
            return total / data.Length;
        }

        /// <summary>
        /// Population form, dividing by Count rather than Count-1; for example, {2,4} with mean 3
        /// gives sqrt(2/2) = 1.
        /// </summary>
        public static double StdDev(ICollection<double> data, double mean)
        {
            double sum = 0;

            foreach (var v in data)
            {
                sum += Math.Pow(v - mean, 2);
            }

            return Math.Sqrt(sum / data.Count);
        }

        /// <summary>
        /// Same upper-middle rule as the double overload, with the result returned as a double.
        /// </summary>
        public static double Median(IEnumerable<ushort> data)
        {
            ushort[] sorted = data.OrderBy(i => i).ToArray();

            return sorted[sorted.Length / 2];
        }

        public static double Mean(ushort[] data)
        {
            double total = 0;
            for (int i = 0; i < data.Length; i++)
            {
                total += data[i];
            }

            return total / data.Length;
        }

        public static double Mean(IList<ushort> data)
        {
            double total = 0;
            for (int i = 0; i < data.Count; i++)
            {
                total += data[i];
            }

            return total / data.Count;
        }

        public static double StdDev(ICollection<ushort> data, double mean)
        {
            double sum = 0;

            foreach (var v in data)
            {
                sum += Math.Pow(v - mean, 2);
            }

            return Math.Sqrt(sum / data.Count);
        }
    }
}
