/*
 * Immutable progress snapshot pairing a completion percentage with a throughput value; the
 * protected constructor leaves both at zero.
 */
namespace Zensalor.Core
{
    public class ProgressInfo
    {
        public ProgressInfo(double percentage, double throughput)
        {
            this.Percentage = percentage;
            this.Throughput = throughput;
        }

        protected ProgressInfo()
        { }

        public double Percentage { get; private set; }

        public double Throughput { get; private set; }
    }
}
