using System.Runtime.InteropServices;

namespace Zensalor.Framework
{
    /// <summary>
    /// Structure representing the TIFF file header.
    /// 
    /// This class assumes byte ordering compatible with Intel.
    /// 
    /// http://www.awaresystems.be/imaging/tiff/tifftags/baseline.html
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TiffFileHeader
    {
        /// <summary>
        /// The field order and sizes, 2 + 2 + 4 bytes, match the 8-byte header, so the struct can
        /// be written byte for byte.
        /// </summary>
        public short ByteOrder;
        public short Version;
        public int IFDOffset; // Image File Directory

        public TiffFileHeader(int ifdOffset)
        {
            // 0x4949 is "II", the little-endian marker that agrees with the byte order the struct
            // is written in.
            ByteOrder = 0x4949;
            // 42, the fixed TIFF version number that every reader checks.
            Version = 0x002A;
            // This is the byte offset from the start of the file to the first IFD; with the header
            // alone it would be at least 8.
            IFDOffset = ifdOffset;
        }
    }
}
