/*
 * Serializes a waveform to a binary file: a header of type id, version, timing and range values,
 * sample count, id, timestamps, a length-prefixed UTF-8 name of at most 128 bytes and a color,
 * then the samples as raw doubles from byte 512. Read must consume the fields in exactly the order
 * Write produces them. Both methods dispose the stream they are given, and both seek, so the
 * stream must support seeking.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Zensalor.Core.IO
{
    public class WaveformSerializer
    {
        const int _version = 1;
        /// <summary>
        /// The longest header is 212 bytes (4 + 4 + 32 + 4 + 16 + 16 + 4 + 128 + 4), so the samples
        /// always have room to start here.
        /// </summary>
        const int _fileHeaderSize = 512;

        public Waveform Read(Stream stream, IProgress<double> progress = null)
        {
            using (var reader = new BinaryReader(stream))
            {
                int typeId = reader.ReadInt32();
                // The type identifier that Write puts first.
                if (typeId != (int)DataTypes.WAVEFORM)
                    throw new FileFormatException("Data type is invalid. Expected : waveform.");

                // The version is read to keep the position aligned; no field depends on it.
                int version = reader.ReadInt32();

                double startTime = reader.ReadDouble();
                double samplingTime = reader.ReadDouble();   // This is used to compute the signal's frequency
                double minimumRange = reader.ReadDouble();
                double maximumRange = reader.ReadDouble();
                int signalLength = reader.ReadInt32();
                // Samples start at 512 and take 8 bytes each, so a 4608-byte stream can hold at
                // most 512 samples; larger or negative counts are refused.
                if (signalLength < 0 || signalLength > (stream.Length - _fileHeaderSize) / sizeof(double))
                    throw new FileFormatException("Signal length is invalid.");

                Guid id = new Guid(reader.ReadBytes(16));
                long createTime = reader.ReadInt64();
                long modifyTime = reader.ReadInt64();

                int nameByteLength = reader.ReadInt32();
                if (nameByteLength < 0)
                    throw new FileFormatException("Name length is invalid.");
                // Write never stores more than 128 name bytes; a larger stored length reads only
                // the first 128.
                if (nameByteLength > 128)
                    nameByteLength = 128;

                string name = Encoding.UTF8.GetString(reader.ReadBytes(nameByteLength));

                uint color = reader.ReadUInt32();

                // The samples are read from the fixed offset, skipping whatever lies between the
                // header's end and byte 512.
                stream.Seek(_fileHeaderSize, SeekOrigin.Begin);
                byte[] buf = reader.ReadBytes(signalLength * sizeof(double));
                double[] signal = new double[signalLength];

                // BlockCopy moves the bytes as stored, in the host's double layout.
                System.Buffer.BlockCopy(buf, 0, signal, 0, buf.Length);

                var waveform = new Waveform(
                    name, 
                    signal, 
                    startTime, 
                    samplingTime, 
                    new Range<double>(minimumRange, maximumRange))
                {
                    Id = id,
                    DateCreated = DateTimeUtility.GetLocalTime(createTime),
                    DateModified = DateTimeUtility.GetLocalTime(modifyTime),                 
                    Color = Drawing.Color.FromArgb(color),
                    DateSaved = DateTime.Now
                };

                return waveform;
            }
        }

        public void Write(Stream stream, Waveform data, IProgress<double> progress = null)
        {
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((int)DataTypes.WAVEFORM);  //Type Identifier        
                writer.Write(_version);
                writer.Write(data.StartTime);                 //this is the time offset of the signal
                writer.Write(data.SamplingTime);                  //Used to calcuate the signal's frequency.                
                writer.Write(data.SaturationRange.Min);                      //these 2 values are for scaling the data 
                writer.Write(data.SaturationRange.Max);
                writer.Write(data.Points.Length);

                writer.Write(data.Id.ToByteArray());
                writer.Write(DateTimeUtility.GetUnixTimestamp(data.DateCreated));
                writer.Write(DateTimeUtility.GetUnixTimestamp(data.DateModified));

                // Trimmed to 128 characters, then to whole characters that fit the 128 bytes Read
                // takes.
                var name = data.Name.Length > 128 ? data.Name.Substring(0, 128) : data.Name;
                // A name of 100 two-byte characters encodes to 200 bytes and is shortened one
                // character at a time to 64.
                while (Encoding.UTF8.GetByteCount(name) > 128)
                    name = name.Substring(0, name.Length - 1);
                var nameBytes = Encoding.UTF8.GetBytes(name);

                writer.Write(nameBytes.Length);
                writer.Write(nameBytes);

                writer.Write((uint)data.Color.ToArgb());

                // The seek places the samples at 512 whatever the name's length, where Read
                // expects them.
                stream.Seek(_fileHeaderSize, SeekOrigin.Begin);
                byte[] buffer = new byte[data.Points.Length * 8];
                Buffer.BlockCopy(data.Points.ToArray(), 0, buffer, 0, buffer.Length);

                writer.Write(buffer);
            }
        }
    }
}
