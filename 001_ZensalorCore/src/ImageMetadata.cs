/*
 * Image geometry and capture settings, XML-serialized under the element name ImageMetaData.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zensalor.Core
{
    [Serializable()]
    [XmlRoot(ElementName="ImageMetaData")]
    public class ImageMetadata
    {
        /// <summary>
        /// Defaults are a 16-bit depth and averaging and binning factors of 1. An empty region list
        /// is created, so Regions is non-null after construction.
        /// </summary>
        public ImageMetadata()
        {
            BitDepth = 16;

            Regions = new List<ImageROI>();
            Averaging = 1;
            Binning = 1;
        }

        public int Averaging { get; set; }

        public int Binning { get; set; }

        public double Gain { get; set; }

        public int BitDepth { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public double PixelSize { get; set; }

        public List<ImageROI> Regions { get; set; }

        /// <summary>
        /// Bytes per frame at two bytes per pixel regardless of BitDepth; for example, 640x480
        /// gives 614400.
        /// </summary>
        public int GetFrameSize()
        {
            return this.Width * this.Height * 2;
        }
    }
}
