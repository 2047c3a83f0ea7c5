using System;
using System.Runtime.InteropServices;

namespace Zensalor.Core.IO
{
    /// <summary>
    /// Byte-exact 12-byte classic TIFF directory entry, used for raw struct copies both ways.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi, Size = 12, Pack = 1)]
    public struct TiffTag
    {
        [FieldOffset(0)]
        public ushort Id;             //tiff tag id number
        [FieldOffset(2)]
        public ushort Type;           //data type of tag, see TIFF ref., p. 146 -- short: 3, long: 4
        [FieldOffset(4)]
        public uint Count;            //number of values, i.e. 2 means 2 shorts or longs; 1 for strings
        /// <summary>
        /// Holds the value itself when it fits in 4 bytes; this code reads and writes only inline
        /// values.
        /// </summary>
        [FieldOffset(8)]
        public uint Value;            //value or offset to values for this tag

        public override string ToString()
        {
            var id = (Tiff.TagIds)Id;

            return $"ID : {Id}({id.ToString()}), Type : {Type} Count : {Count} Value : {Value}";
        }
    }
}
