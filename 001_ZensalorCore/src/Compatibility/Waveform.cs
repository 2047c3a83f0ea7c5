/*
 * Accumulates one legacy waveform's samples. Its descriptive fields come from the dataset XML,
 * AddValue and ClearValues fill and reset the samples for each CSV file, and Convert builds a
 * current waveform from a copy of those samples plus the descriptive fields.
 */
using Zensalor.Core;

namespace Zensalor.Core.Compatibility
{
	public class Waveform
    {
        private List<double> _values;

        public Waveform()
        {
            _values = new List<double>();
        }

        public string Name { get; init; }

        public DateTime DateCreated { get; init; }

        public double StartTime { get; init; }

        public double SamplingTime { get; init; }

        public Range<double> SaturationRange { get; init; }


        public void AddValue(double d)
        {
            _values.Add(d);
        }

        public void ClearValues()
        {
            _values.Clear();
        }

        public Zensalor.Core.Waveform Convert()
        {
            return new Zensalor.Core.Waveform(Name, _values.ToArray(), StartTime, SamplingTime, SaturationRange)
            {
                DateCreated = DateCreated
            };
        }
	}
}
