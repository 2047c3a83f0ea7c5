/*
 * Explicit 20-byte layout: two ushorts at offsets 0 and 2, then ulong Count at 4 and ulong Value
 * at 12.
 */
using System.Runtime.InteropServices;

namespace Zensalor.Core.IO
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct BigTiffTag
    {
        [FieldOffset(0)]
        public ushort Id;
        [FieldOffset(2)]
        public ushort Type;
        [FieldOffset(4)]
        public ulong Count;
        [FieldOffset(12)]
        public ulong Value;
    }
}
