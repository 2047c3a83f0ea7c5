/*
 * Sampling setup of a recorded signal set (timing, channel and sample counts, bit depth),
 * XML-serialized under the element name SignalMetaData.
 */
using System;
using System.Xml.Serialization;

namespace Zensalor.Core
{
    [Serializable()]
    [XmlRoot(ElementName = "SignalMetaData")]
    public class SignalMetadata
    {
        public double SamplingTime { get; set; }

        public int StartTime { get; set; }

        public int NumberOfChannels { get; set; }

        public int NumberOfSamples { get; set; }

        public int BitDepth { get; set; }
    }
}
