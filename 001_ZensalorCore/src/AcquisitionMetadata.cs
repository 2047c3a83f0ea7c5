/*
 * Holds the timing and trigger settings of one acquisition as plain properties, and is
 * XML-serialized under the element name AcquisitionMetaData.
 */
using System;
using System.Xml.Serialization;

namespace Zensalor.Core
{
    [Serializable()]
    [XmlRoot(ElementName = "AcquisitionMetaData")]
    public class AcquisitionMetadata
    {
        public double ExposureTime { get; set; }

        public double FrameRate { get; set; }

        public double StartTime { get; set; }

        public int NumberOfFrames { get; set; }

        public string TriggerMode { get; set; }
    }
}
