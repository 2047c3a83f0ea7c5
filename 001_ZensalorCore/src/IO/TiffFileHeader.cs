using System;
using Zensalor.Core.Drawing;

namespace Zensalor.Core.IO
{
    /// <summary>
    /// Create a new TIFF header with the given IFD offset
    /// </summary>
    public struct TiffFileHeader
    {
        /// <summary>
        /// Written as 8 raw bytes: "II" byte order, version 42, then the offset of the first
        /// directory.
        /// </summary>
        public short ByteOrder;
        public short Version;
        public int IFDOffset;

        public TiffFileHeader(int ifdOffset)
        {
            ByteOrder = 0x4949;  //little endian (Intel)
            Version = 0x2A;      //TIFF version number 
            IFDOffset = ifdOffset;
        }
    }
}
