namespace Zensalor.Core.IO.Imaging;

/// <summary>
/// The 16-byte BigTIFF header: "II" byte order, version 43, offset size 8, a reserved 0, then the
/// 8-byte offset of the first directory. Written as raw bytes.
/// </summary>
public struct BigTiffFileHeader
{
    public short ByteOrder;
    public short Version;
    public short OffsetSize;
    public short Reserved;
    public long FirstDirectoryOffset;

    public BigTiffFileHeader(long firstDirectoryOffset)
    {
        ByteOrder = 0x4949;
        Version = 43;
        OffsetSize = 8;
        Reserved = 0;
        FirstDirectoryOffset = firstDirectoryOffset;
    }
}
