using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Text;
using Zensalor.Core.Drawing;

namespace Zensalor.Core;

/// <summary>
/// A frame from a camera. It may not represent the full view of the camera
/// because it only has regions that were downloaded from the camera
/// </summary>
public class Frame : IImage
{
    // Just to speed up calls if the frame is not dirty/changed
    private readonly ushort[] _pixels;
    /// <summary>
    /// The stats are computed lazily once and then cached. Writing into Pixels afterwards does not
    /// refresh Min, Max or Mean.
    /// </summary>
    private ImageStats _stats;

    /// <summary>
    /// Creates a new Frame. When the frame represents the full
    /// image such as loaded from a file the regions parameter can be null,
    /// otherwise the regions array corresponds to the pixel data in the pixels array.
    /// </summary>
    /// <param name="pixels"></param>
    /// <param name="bitDepth"></param>
    /// <param name="w"></param>
    /// <param name="h"></param>
    /// <param name="regions"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public Frame(ushort[] pixels, int bitDepth, int w, int h, IReadOnlyList<Rectangle>? regions = null)
    {
        _pixels = pixels ?? throw new ArgumentNullException(nameof(pixels));
        if (pixels.Length != w * h) throw new ArgumentException("Frame pixel array length is incorrect!");
        Width = w;
        Height = h;
        BitDepth = bitDepth;
        // With no regions given, the whole frame counts as one populated region.
        Regions = regions ?? [ new Rectangle(0, 0, w, h) ];
    }

    /// <summary>
    /// Create a frame with a fixed size and bitdepth but pixel buffer is filled with zeros
    /// </summary>
    /// <param name="bitDepth"></param>
    /// <param name="w"></param>
    /// <param name="h"></param>
    protected Frame(int bitDepth, int w, int h)
    {
        Width = w;
        Height = h;
        BitDepth = bitDepth;
        Regions = [ new Rectangle(0, 0, w, h) ];
        _pixels = new ushort[w * h];
    }

    /// <summary>
    /// Returns the list of regions in this frame
    /// </summary>
    public IReadOnlyList<Rectangle> Regions { get; }

    /// <summary>
    /// Returns the raw pixels.
    /// The full pixel array may not be defined, to see which parts are
    /// populated call <see cref="Regions"/>
    /// </summary>
    public ushort[] Pixels => _pixels;

    /// <summary>
    /// Returns the bit depth of <see cref="Pixels"/>
    /// </summary>
    public int BitDepth { get; set; }

    /// <summary>
    /// Returns the frame width
    /// </summary>
    public int Width { get; }

    /// <summary>
    /// Returns the frame height
    /// </summary>
    public int Height { get; }

    /// <summary>
    /// Returns the size of the image frame in bytes
    /// </summary>
    public int Size => Width * Height * sizeof(ushort);

    /// <summary>
    /// Returns the average of the image values
    /// </summary>
    public double MeanValue
    {
        get
        {
            _stats ??= ImageStats.FromFrame(this);
            return _stats.Mean;
        }
    }

    /// <summary>
    /// Returns the minimum of the image values
    /// </summary>
    public ushort MinValue
    {
        get
        {
            _stats ??= ImageStats.FromFrame(this);
            return _stats.Min;
        }
    }

    /// <summary>
    /// Returns the maximum value of the image values
    /// </summary>
    public ushort MaxValue
    {
        get
        {
            _stats ??= ImageStats.FromFrame(this);
            return _stats.Max;
        }
    }

    /// <summary>
    /// Computes the saturation value in ADU
    /// </summary>
    public ushort SaturationValue => (ushort)(Math.Pow(2, BitDepth) - 1);

    /// <summary>
    /// Creates a string representation of this frame containing width, height and bit depth
    /// </summary>
    /// <returns></returns>
    public override string ToString() => $"{Width}x{Height},{BitDepth}-bit";

    /// <summary>
    /// Recreates a Frame object from a base64 representation
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static Frame FromBase64(string s)
    {
        // Layout: width, height and bit depth as three 4-byte integers in machine byte order,
        // followed by w*h little-endian-order ushort pixels. Regions are not stored, so a decoded
        // frame always covers the full image.
        byte[] data = Convert.FromBase64String(s);
        var w = BitConverter.ToInt32(data, 0);
        var h = BitConverter.ToInt32(data, 4);
        var bitDepth = BitConverter.ToInt32(data, 8);
        ushort[] pixels = new ushort[w * h];
        Buffer.BlockCopy(data, sizeof(int) * 3, pixels, 0, pixels.Length * 2);
        return new Frame(pixels, bitDepth, w, h);
    }

    public string ToBase64()
    {
        // The buffer is sized for the 12-byte header plus 2 bytes per pixel. The header is written
        // through the stream, and the pixels are block-copied after it.
        byte[] stream = new byte[Width * Height * 2 + sizeof(int) * 3];
        using var ms = new MemoryStream(stream);
        ms.Write(BitConverter.GetBytes(Width), 0, 4);
        ms.Write(BitConverter.GetBytes(Height), 0, 4);
        ms.Write(BitConverter.GetBytes(BitDepth), 0, 4);
        Buffer.BlockCopy(_pixels, 0, stream, sizeof(int) * 3, _pixels.Length * 2);
        return Convert.ToBase64String(stream);
    }

    public Frame DeepCopy()
    {
        var dest = new ushort[_pixels.Length];
        Buffer.BlockCopy(_pixels, 0, dest, 0, _pixels.Length * 2);
        // The regions list is shared with the copy rather than duplicated.
        return new Frame(dest, BitDepth, Width, Height, Regions);
    }

    public Frame ShiftBits(int outputBitDepth)
    {
        if (outputBitDepth > 16 || outputBitDepth <= 0)
            throw new ArgumentException("Output bitdepth must be between 1 and 16");
        // For example, a 12-bit frame shifted to 16 bits moves every pixel left by 4. Going the
        // other way drops the 4 low bits.
        int shiftBits = Math.Abs(outputBitDepth - BitDepth);
        ushort[] result = new ushort[_pixels.Length];
        if (outputBitDepth == BitDepth)
        {
            Buffer.BlockCopy(_pixels, 0, result, 0, _pixels.Length * sizeof(ushort));
        }
        else if (outputBitDepth - BitDepth > 0)
        {
            var span = _pixels.AsSpan();
            for (var i = 0; i < span.Length; i++)
                result[i] = (ushort)(span[i] << shiftBits);
        }
        else
        {
            var span = _pixels.AsSpan();
            for (var i = 0; i < span.Length; i++)
                result[i] = (ushort)(span[i] >> shiftBits);
        }
        return new Frame(result, outputBitDepth, Width, Height, Regions);
    }

    public void CopyRegions(byte[] dest)
    {
        ArgumentNullException.ThrowIfNull(dest);
        if (dest.Length != Width * Height * 2)
            throw new ArgumentException("Buffer size is incorrect!");

        foreach (var region in Regions)
        {
            var delta = region.Width * 2;
            var end = region.Y + region.Height;
            for (int y = region.Y; y < end ; y++)
            {
                // Offsets are in bytes because Buffer.BlockCopy counts bytes. Source and
                // destination use the same layout, so pixels outside the regions keep whatever
                // dest held.
                var offset = (y * Width + region.X) * sizeof(ushort);
                Buffer.BlockCopy(_pixels, offset, dest, offset, delta);
            }
        }
    }

    /// <summary>
    /// Returns the image pixel data with its bitnumber reduced to 8. This is
    /// equavilent to shifting the data portion a number of times to the right
    /// and dropping the values.
    /// </summary>
    /// <returns></returns>
    public byte[] Get8bppArray()
    {
        var result = new byte[_pixels.Length];
        CopyPixelsAs8bpp(result);
        return result;
    }

    public unsafe void CopyPixelsAs8bpp(Span<byte> buffer)
    {
        // Assumes BitDepth is at least 8. For example, 12-bit data is shifted right by 4 to fit a
        // byte.
        var shiftBits = (byte)(BitDepth - 8);
        var k = 0;

        if (Avx2.IsSupported)
        {
            fixed (byte* destination = &buffer.GetPinnableReference())
            fixed (ushort* source = &new ReadOnlySpan<ushort>(_pixels).GetPinnableReference())
            {
                // The stride is 2x the vector sizes (since we're converting from u16 to u8)

                var stride = Vector256<ushort>.Count * 2;
                // The vector loop stops at least one full stride before the end, and the scalar
                // loop below converts the remainder. A buffer of exactly one stride is therefore
                // handled entirely by the scalar loop.
                var stop = _pixels.Length - stride;
                while (k < stop)
                {
                    var a = Vector256.Load(source+k);
                    var b = Vector256.Load(source+Vector256<ushort>.Count+k);

                    // Drop least significant bits
                    a = Avx2.ShiftRightLogical(a, shiftBits);
                    b = Avx2.ShiftRightLogical(b, shiftBits);

                    // Down cast the packs back to bytes
                    var merged = Avx2.PackUnsignedSaturate(a.AsInt16(), b.AsInt16()).AsUInt64();

                    // Packing works per 128-bit lane, so the
                    // ulongs are in the wrong order.
                    var fixedOrder = Avx2.Permute4x64(merged, 0b11011000).AsByte();
                    Avx.Store(destination+k, fixedOrder);
                    k += stride;
                }
            }
        }

        while (k < _pixels.Length)
        {
            buffer[k] = (byte)(_pixels[k] >> shiftBits);
            k++;
        }
    }

    /// <summary>
    /// In case of regions and packed frames we use this method to copy the buffer into a byte buffer as 8bpp
    /// </summary>
    /// <param name="buffer"></param>
    public void CopyRegionsAs8bpp(Span<byte> buffer)
    {
        var shiftBits = BitDepth - 8;

        foreach (var region in Regions)
        {
            for (var i = 0; i < region.Height; i++)
            {
                // The destination uses the same index as the source, one byte per pixel, so buffer
                // must be at least Width*Height bytes long.
                var src = (region.Y + i) * Width + region.X;
                var nBytes = region.Width;

                var slice = new ReadOnlySpan<ushort>(_pixels, src, nBytes);
                var dest = buffer[src..(src+nBytes)];
                for (var s = 0; s < nBytes; s++)
                    dest[s] = (byte)(slice[s] >> shiftBits);
            }
        }
    }

    public void Get8bppArray(double gain, int offset, bool isBipolar, byte[] buffer)
    {
        // Gain is in dB. For example, 20 dB gives a factor of 10, and 6 dB gives roughly 2.
        var g = Math.Pow(10, gain / 20);
        int pixel;
        var mean = 0;

        if (isBipolar)
        {
            // In bipolar mode the gain is applied around mid-scale, and the offset is ignored.
            mean = SaturationValue / 2;
            offset = 0;
        }

        foreach (var region in Regions)
        {
            var yEnd = region.Y + region.Height;
            var xEnd = region.X + region.Width;
            for (int y = region.Y; y < yEnd; y++)
            {
                for (int x = region.X; x < xEnd; x++)
                {
                    var i = y * Width + x;
                    pixel = (int)(((_pixels[i] - mean - offset) * g) + mean);
                    // Values are clamped before the shift. A pixel at or above saturation maps to
                    // 255, and a pixel at or below 0 maps to 0.
                    if (pixel >= SaturationValue)
                        buffer[i] = 255;
                    else if (pixel <= 0)
                        buffer[i] = 0;
                    else
                        buffer[i] = (byte)(pixel >> (BitDepth - 8));
                }
            }
        }
    }

    /// <summary>
    /// Converts a Frame object to a ScalarField. Named frame for historic reasons.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public ScalarField<ushort> ToScalarField(string name = "frame")
        => new(ShiftBits(16).Pixels, Width, Height, name, "");


    /// <summary>
    /// Returns a pixel. Coordinate (0,0) is the top-left pixel
    /// </summary>
    public ushort GetPixel(int x, int y)
    {
        // Out-of-range coordinates are clamped to the nearest edge pixel rather than throwing.
        if (x < 0) x = 0;
        else if (x >= Width) x = Width - 1;

        if (y < 0) y = 0;
        else if (y >= Height) y = Height - 1;

        return _pixels[y * Width + x];
    }

    /// <summary>
    /// Gets the average of all pixels in a square are sampled around point (x,y) using a given grid size
    /// </summary>
    public double GetPixelAvg(int x, int y, int d)
    {
        double sum = 0;

        // Trying (x,y) and d=1 => we want the size-0 square.
        // Trying (x,y) and d=3 -> (size-1) square centered at (x,y). Etc.
        int half = (d - 1) / 2;

        // x and y of top-left most indexed location.
        int startX = x - half;
        int startY = y - half;

        // x and y of bottom-right indexed location.
        int endX = x + half;
        int endY = y + half;


        var width = Width;
        var height = Height;
        if (startX < 0)
            startX = 0;
        if (startY < 0)
            startY = 0;
        if (endX >= width)
            endX = width - 1;
        if (endY >= height)
            endY = height - 1;

        for (int yy = startY; yy <= endY; yy++)
            for (int xx = startX; xx <= endX; xx++)
                sum += _pixels[yy * width + xx];

        // Number of cells covered by above nested loop.
        int count = (endY - startY + 1) * (endX - startX + 1);
        // Because the window is clipped at the edges, pixels near a border are averaged over fewer
        // cells.
        return sum / count;
    }

    /// <summary>
    /// Returns the image as a csv string
    /// </summary>
    /// <param name="format">The number format, such as "D"</param>
    /// <returns></returns>
    public string ToCsv(string? format = null)
    {
        StringBuilder sb = new();
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                // Every value is followed by a comma, including the last one in each row.
                sb.Append(_pixels[x + y * Width].ToString(format));
                sb.Append(',');
            }

            sb.Append('\n');
        }

        return sb.ToString();
    }
}
