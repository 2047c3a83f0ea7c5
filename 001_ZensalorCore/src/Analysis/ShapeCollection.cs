/*
 * Serializes an observable list of shapes to and from a versioned binary layout. ToByteArray
 * writes the format number 1 and the shape count. For each shape it then writes the UTF-8 name
 * length and bytes, the color as a uint, a type code from ROITypes, and a payload specific to that
 * type. FromStream reads the format number and sends format 1 to FromStreamV1. Counts are checked
 * with CheckedLength before any array is allocated.
 */
using System.Collections.ObjectModel;
using System.Text;
using Zensalor.Core.Drawing;

namespace Zensalor.Core.Analysis;

/// <summary>
/// Collection of shapes non-interfering with a view
/// </summary>
[Serializable()]
public class ShapeCollection : ObservableCollection<Shape>
{
    public ShapeCollection(IEnumerable<Shape> shapes) : base(shapes)
    {
    }

    public ShapeCollection() : base()
    {
    }

    /// <summary>
    /// Creates shape collection from binary data
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static ShapeCollection FromByteArray(byte[] data)
    {
        using MemoryStream ms = new MemoryStream(data);
        return FromStream(ms);
    }

    /// <summary>
    /// Creates shape collection from binary data stream
    /// </summary>
    /// <param name="ms"></param>
    /// <returns></returns>
    public static ShapeCollection FromStream(Stream ms)
    {

        using BinaryReader reader = new BinaryReader(ms, Encoding.UTF8, true);

        // read format
        int format = reader.ReadInt32();
        switch (format)
        {
            case v1Format:
                return FromStreamV1(reader);
            default:
                // Any format other than 1 yields an empty collection instead of an exception, and
                // nothing after the format number is read.
                return new ShapeCollection();
        }
    }

    /// <summary>
    /// Transforms shape collection to binary representation
    /// </summary>
    /// <returns></returns>
    public byte[] ToByteArray()
    {
        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms);
        ToStreamV1(writer);
        return ms.ToArray();
    }

    #region Private stuff

    // Format version
    const int v1Format = 1;

    private static Point2D ReadPoint(BinaryReader reader)
    {
        var x = reader.ReadDouble();
        var y = reader.ReadDouble();
        return new Point2D(x, y);
    }

    /// <summary>
    /// Rejects negative counts and counts above int.MaxValue. On seekable streams it also rejects
    /// counts whose minimum size exceeds the bytes left. Example: 1000 vertices at 16 bytes need
    /// 16000 bytes, so with 100 bytes remaining it throws. Non-seekable streams only get the sign
    /// and range check. The product is taken in long, so int.MaxValue times 16 does not overflow.
    /// </summary>
    private static int CheckedLength(BinaryReader reader, long count, int elementSize)
    {
        var stream = reader.BaseStream;
        if (count < 0 || count > int.MaxValue
            || (stream.CanSeek && count * elementSize > stream.Length - stream.Position))
        {
            throw new InvalidDataException("Invalid element count in shape data");
        }
        return (int)count;
    }

    private static Point2D[] ReadVertices(BinaryReader reader)
    {
        // Each vertex is two doubles, 16 bytes, matching what ReadPoint consumes.
        int cnt = CheckedLength(reader, reader.ReadInt32(), 2 * sizeof(double));
        var vertices = new Point2D[cnt];
        for (int i = 0; i < cnt; i++)
        {
            vertices[i] = ReadPoint(reader);
        }
        return vertices;
    }

    private static ShapeCollection FromStreamV1(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        // A zero or negative shape count returns an empty collection rather than failing.
        if (count <= 0)
        {
            return new ShapeCollection();
        }

        // Each shape holds at least its name size, color and type
        count = CheckedLength(reader, count, 3 * sizeof(int));
        var shapes = new Shape[count];

        // Read each shape
        for (int i = 0; i < count; i++)
        {
            int nameSize = CheckedLength(reader, reader.ReadInt32(), 1);
            byte[] nameData = reader.ReadBytes(nameSize);
            string name = Encoding.UTF8.GetString(nameData);
            var color = (Color)reader.ReadUInt32();
            var shapeType = (ROITypes)reader.ReadInt32();
            switch (shapeType)
            {
                case ROITypes.Point2D:
                    // Point2D is itself a shape, so the point read is stored directly.
                    shapes[i] = ReadPoint(reader);
                    break;
                case ROITypes.Line2D:
                    var p1 = ReadPoint(reader);
                    var p2 = ReadPoint(reader);
                    shapes[i] = new Line2D(p1, p2);
                    break;
                case ROITypes.Polyline:
                    shapes[i] = new Polyline(ReadVertices(reader));
                    break;
                case ROITypes.Circle:
                    var p = ReadPoint(reader);
                    var edge = ReadPoint(reader);
                    // A circle is stored as its center coordinates plus one edge point, in the
                    // same order the writer emits them.
                    shapes[i] = new Circle(p.X, p.Y, edge);
                    break;
                case ROITypes.Polygon:
                    shapes[i] = new Polygon(ReadVertices(reader));
                    break;
                case ROITypes.Rectangle:
                    var x = reader.ReadDouble();
                    var y = reader.ReadDouble();
                    var width = reader.ReadDouble();
                    var height = reader.ReadDouble();
                    shapes[i] = new Rectangle(x, y, width, height);
                    break;
                case ROITypes.BinaryMask:
                    var w = reader.ReadInt32();
                    var h = reader.ReadInt32();
                    // A negative dimension is turned into -1 so that CheckedLength throws. The
                    // product is computed in long, so 70000 by 70000 (4.9 billion) is rejected
                    // instead of overflowing int.
                    var maskSize = CheckedLength(reader, w < 0 || h < 0 ? -1 : (long)w * h, 1);
                    var data = reader.ReadBytes(maskSize);
                    shapes[i] = new BinaryMask(data, w, h);
                    break;
            }
            // Name and color are applied after construction, because the type-specific payloads do
            // not carry them.
            shapes[i].Name = name;
            shapes[i].Color = color;
        }
        return new ShapeCollection(shapes);
    }

    private void ToStreamV1(BinaryWriter writer)
    {
        void WritePoint(BinaryWriter writer, Point2D point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
        }

        // Maps the runtime shape type to its persisted code. An unsupported type throws
        // ArgumentException after earlier shapes have already been written to the stream.
        ROITypes GetROIType(IShape roi)
        {
            switch (roi)
            {
                case Point2D:
                    return ROITypes.Point2D;
                case Line2D:
                    return ROITypes.Line2D;
                case Polyline:
                    return ROITypes.Polyline;
                case Polygon:
                    return ROITypes.Polygon;
                case Rectangle:
                    return ROITypes.Rectangle;
                case BinaryMask:
                    return ROITypes.BinaryMask;
                case Circle:
                    return ROITypes.Circle;
                default:
                    throw new ArgumentException("Unknown type");
            }
        }

        // Write format
        writer.Write(v1Format);

        // Write count
        writer.Write(this.Count);

        // Write each shape in the list
        foreach (Shape shape in this)
        {
            byte[] nameData = Encoding.UTF8.GetBytes(shape.Name);
            writer.Write(nameData.Length);
            writer.Write(nameData);
            writer.Write((uint)shape.Color);
            writer.Write((int)GetROIType(shape));
            switch (shape)
            {
                case Point2D p:
                    WritePoint(writer, p);
                    break;
                case Line2D l:
                    WritePoint(writer, l.P1);
                    WritePoint(writer, l.P2);
                    break;
                case Polyline l:
                    // The vertex count goes out as an int before the points, which is the layout
                    // ReadVertices expects.
                    writer.Write(l.Vertices.Count);
                    foreach (var v in l.Vertices)
                    {
                        WritePoint(writer, v);
                    }
                    break;
                case Polygon p:
                    writer.Write(p.Vertices.Count);
                    foreach (var v in p.Vertices)
                    {
                        WritePoint(writer, v);
                    }
                    break;
                case Rectangle r:
                    writer.Write(r.X);
                    writer.Write(r.Y);
                    writer.Write(r.Width);
                    writer.Write(r.Height);
                    break;
                case BinaryMask b:
                    writer.Write(b.Width);
                    writer.Write(b.Height);
                    // Mask bytes get no length prefix of their own; the reader takes the length
                    // from Width times Height. Values must hold exactly that many bytes, or every
                    // later shape is read out of alignment.
                    writer.Write(b.Values.ToArray());
                    break;
                case Circle c:
                    writer.Write(c.X);
                    writer.Write(c.Y);
                    // The edge point follows the center, mirroring the two ReadPoint calls in the
                    // Circle branch of FromStreamV1.
                    writer.Write(c.Edge.X);
                    writer.Write(c.Edge.Y);
                    break;
            }
        }
    }

    /// <summary>
    /// These numbers are the type codes stored in serialized data. Renumbering them would make data
    /// already written decode as the wrong shapes.
    /// </summary>
    private enum ROITypes
    {
        Point2D = 0,
        Line2D = 1,
        Polyline = 2,
        Polygon = 3,
        Rectangle = 4,
        BinaryMask = 5,
        Circle = 6
    }

    #endregion
}
