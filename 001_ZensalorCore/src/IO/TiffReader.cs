/*
 * Reads a TIFF image sequence by file path, loading the per-page offsets through Tiff.ReadMetadata
 * on the first call that needs them and then reading whole sequences, single frames or one pixel's
 * values across frames by seeking to those offsets. The first page serves as both background and
 * reference, and no embedded signals are offered.
 */
using Zensalor.Core.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zensalor.Core.IO
{
    public class TiffReader : ImageSequenceReader
    {
        /// <summary>
        /// One start offset per page, null until ReadEmbeddedMetadata fills it through its out
        /// parameter.
        /// </summary>
        private long[] _imageOffsets;

        /// <summary>
        /// Sized from the metadata at the first GetFrame call and reused by every later call.
        /// </summary>
        private byte[] _readBuffer;


        public TiffReader(string filePath) : base(filePath)
        {
        }


        public override ImageSequence Open(IProgress<double> progress, CancellationToken cancelToken)
        {
            if (_imageOffsets is null)
            {
                ReadEmbeddedMetadata();
            }

            ImageSequence sequence = ImageSequence.FromMetadata(Metadata);
            sequence.Background = GetBackground();

            Tiff.ReadMultiPage(sequence, _imageOffsets, _filePath, progress, cancelToken);

            // A cancelled read returns null rather than a partial sequence.
            if (cancelToken.IsCancellationRequested)
                return null;

            sequence.DateSaved = DateTime.Now;
            sequence.FilePath = _filePath;

            return sequence;
        }

        public override Frame GetFrame(int index)
        {
            if (_imageOffsets is null)
            {
                ReadEmbeddedMetadata();
            }

            int width = Metadata.Image.Width;
            int height = Metadata.Image.Height;

            if (_readBuffer is null)
            {
                _readBuffer = new byte[width * height * 2];
            }

            // A new pixel array per call, so returned frames never share the reused byte buffer.
            ushort[] pixels = new ushort[width * height];

            using (var fs = File.OpenRead(_filePath))
            {
                fs.Seek(_imageOffsets[index], SeekOrigin.Begin);
                fs.Read(_readBuffer, 0, _readBuffer.Length);

                System.Buffer.BlockCopy(_readBuffer, 0, pixels, 0, _readBuffer.Length);
            }

            return new Frame(pixels, Metadata.Image.BitDepth, width, height, Metadata.Image.Regions);
        }

        public override Frame GetBackground()
        {
            return GetFrame(0);
        }

        public override Frame GetReference()
        {
            return GetFrame(0);
        }

        public override void GetPixelSignal(int x, int y, int startFrame, int frameCount, Span<double> buffer, IProgress<double> progress, CancellationToken cancelToken)
        {
            // Any exception is caught and discarded, leaving buffer filled only up to the frame
            // that failed.
            try
            {
                int width = Metadata.Image.Width;
                // Pixel position within a page; samples are two bytes, so for width 640 the pixel
                // (10, 2) sits 2580 bytes after the page start.
                int offset = width * y + x;

                // FileShare.ReadWrite lets this read proceed while other handles hold the file
                // open for writing.
                using (var stream = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new BinaryReader(stream))
                {
                    int index = 0;
                    // Expects _imageOffsets already loaded by Open or GetFrame; this method does
                    // not load them.
                    for (int i = startFrame; i < startFrame + frameCount; i++)
                    {
                        stream.Seek(_imageOffsets[i] + offset * 2, SeekOrigin.Begin);
                        buffer[index++] = reader.ReadUInt16();

                        progress?.Report((100.0) * (i - startFrame + 1) / frameCount);

                        if (cancelToken.IsCancellationRequested)
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public override List<Signal> GetEmbeddedSignals()
        {
            return new List<Signal>();
        }

        protected override ImageSequenceMetadata ReadEmbeddedMetadata()
        {
            return Tiff.ReadMetadata(_filePath, out _imageOffsets);
        }
    }
}
