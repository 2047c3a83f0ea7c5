/*
 * Converts between a structure and its raw bytes using the marshaled layout, so sizes follow
 * Marshal.SizeOf rather than the managed size.
 */
using System.Runtime.InteropServices;

namespace Zensalor.Core;

public static class NativeMethods
{
    public static byte[] GetStructBytes(object myStruct)
    {
        var size = Marshal.SizeOf(myStruct);
        var array = new byte[size];
        var ptr = Marshal.AllocHGlobal(size);
        // The fresh buffer holds no earlier structure, so there is nothing to destroy first.
        Marshal.StructureToPtr(myStruct, ptr, false);
        Marshal.Copy(ptr, array, 0, size);
        Marshal.FreeHGlobal(ptr);

        return array;
    }

    public static T StructFromBytes<T>(byte[] bytes)
    {
        // Pinning stops the array from moving while the structure is read; bytes must hold at
        // least Marshal.SizeOf(T) bytes.
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        var ret = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T))!;
        handle.Free();
        return ret;
    }
}
