namespace Zensalor.Core;

public static class NumberExtensions
{
    /// <summary>
    /// True when the two values agree to six significant digits.
    /// </summary>
    public static bool Equals6DigitPrecision(double a, double b) =>
        Math.Abs(a - b) <= 5e-7 * Math.Max(Math.Abs(a), Math.Abs(b));

    public static (double Min, double Max) GetMinMax(this double[] values) => (values.Min(), values.Max());

    public static (float Min, float Max) GetMinMax(this float[] values) => (values.Min(), values.Max());
}
