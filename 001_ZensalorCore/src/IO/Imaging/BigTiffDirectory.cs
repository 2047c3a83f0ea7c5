namespace Zensalor.Core.IO.Imaging;

/// <summary>
/// One BigTIFF directory: an 8-byte tag count, 20-byte tags and an 8-byte next-directory offset,
/// written followed by its image bytes.
/// </summary>
public class BigTiffDirectory : TiffDirectory
{
    private readonly List<BigTiffTag> _tags = new();

    public BigTiffDirectory()
    {
        _directorySize = 16;
    }

    public override void SetTag(Tiff.TagIds id, params object[] values)
    {
        var tagInfo = Tiff.TagInfos[id];
        if (values.Length != tagInfo.Count)
            throw new ArgumentException("Unexpected value count");

        // Every value fits in the 8-byte value field; a RATIONAL is stored as value over 1.
        ulong value = (tagInfo.Type, tagInfo.Count) switch
        {
            (Tiff.TagTypes.LONG, 1) => (uint)values[0],
            (Tiff.TagTypes.SHORT, 1) => (ushort)values[0],
            (Tiff.TagTypes.SHORT, 2) => (uint)((ushort)values[1] << 16 | (ushort)values[0]),
            (Tiff.TagTypes.RATIONAL, 1) => 1UL << 32 | (uint)values[0],
            _ => throw new NotSupportedException()
        };

        _tags.Add(new BigTiffTag { Id = (ushort)id, Type = (ushort)tagInfo.Type, Count = (ulong)tagInfo.Count, Value = value });
        _directorySize += 20;
        _numberOfTags++;
    }

    public override void Write(Stream stream, byte[] imageBytes, bool isLast)
    {
        ulong imageOffset = (ulong)stream.Position + _directorySize;

        stream.Write(BitConverter.GetBytes(_numberOfTags));
        foreach (var tag in _tags)
        {
            var entry = tag;
            if (entry.Id == (int)Tiff.TagIds.StripOffsets)
                entry.Value = imageOffset;
            stream.Write(NativeMethods.GetStructBytes(entry));
        }

        stream.Write(BitConverter.GetBytes(isLast ? 0UL : imageOffset + (ulong)imageBytes.Length));
        stream.Write(imageBytes);
    }
}
