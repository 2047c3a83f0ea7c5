/*
 * Opens a TIFF image sequence for reading. The constructor parses the metadata and per-frame
 * offsets once through Tiff.ReadMetadata, and later calls use those stored offsets to read either
 * the whole sequence or single frames. Frame zero serves as both background and reference, and the
 * reader supplies no mask and an empty signal list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Zensalor.Core;

namespace Zensalor.Framework.IO
{
    public class TiffReader : IImageSequenceReader
    {
        private string _filePath;
        private long[] _imageOffsets;
        private byte[] _readBuffer;
        private bool _foundXml;

        /// <summary>
        /// Throws FileNotFoundException for a missing path, and parse errors from Tiff.ReadMetadata
        /// propagate out of the constructor.
        /// </summary>
        public TiffReader(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }
            _filePath = filePath;
            this.Metadata = ReadMetadata(_filePath);

        }

        public string FileName
        {
            get { return Path.GetFileName(_filePath); }
        }

        public bool FoundXml
        {
            get { return _foundXml; }
        }

        public long EstimateDataSize()
        {
            // Casting to long before multiplying prevents int overflow: 512 x 512 x 8192 frames x
            // 2 bytes is 4,294,967,296.
            return (long)this.Metadata.Image.Width * (long)this.Metadata.Image.Height * this.Metadata.Acquisition.NumberOfFrames * 2L;
        }

        public ImageSequenceMetadata Metadata { get; private set; }

        /// <summary>
        /// Reads every frame into a new sequence. On cancellation the partial sequence is disposed
        /// and null is returned, so callers must check for null.
        /// </summary>
        public ImageSequence Open(IProgress<double> progress, CancellationToken cancelToken)
        {
            var tiff = new Tiff();
            var sequence = ImageSequence.FromMetadata(this.Metadata);
            sequence.Background = GetBackground();
            tiff.ReadMultiPage(sequence, _imageOffsets, _filePath, progress, cancelToken);

            if (cancelToken.IsCancellationRequested)
            {
                sequence.Dispose();
                GC.Collect();
                return null;
            }

            // A fully loaded file is marked as a finished acquisition with no unsaved changes.
            sequence.AcquisitionDone = true;
            sequence.UnsavedChangesExist = false;
            return sequence;
        }

        public Frame GetFrame(int index)
        {
            var width = this.Metadata.Image.Width;
            var height = this.Metadata.Image.Height;

            // The read buffer is sized on first use from the metadata and reused by later calls on
            // this reader.
            if (_readBuffer == null)
            {
                _readBuffer = new byte[width * height * 2];
            }

            var pixels = new ushort[width * height];
            // The file is opened on each call, so frames can be fetched in any order; an index
            // outside the offsets array throws.
            using (var fs = File.OpenRead(_filePath))
            {
                fs.Seek(_imageOffsets[index], SeekOrigin.Begin);
                fs.Read(_readBuffer, 0, _readBuffer.Length);
            }
            Buffer.BlockCopy(_readBuffer, 0, pixels, 0, _readBuffer.Length);
            return new Frame(pixels, Metadata.Image.BitDepth, width, height);
        }

        public Frame GetBackground()
        {
            return GetFrame(0);
        }

        public Frame GetReference()
        {
            return GetFrame(0);
        }

        public byte[] GetMask()
        {
            return null;
        }

        public List<Signal> GetEmbeddedSignals()
        {
            return new List<Signal>();
        }

        private ImageSequenceMetadata ReadMetadata(string filePath)
        {
            ImageSequenceMetadata metadata = null;
            var tiff = new Tiff();
            try
            {
                // Fills _foundXml and _imageOffsets directly as out arguments.
                metadata = tiff.ReadMetadata(filePath, out _foundXml, out _imageOffsets);
            }
            catch (FileFormatException)
            {
                // Both catch clauses rethrow unchanged, so every exception from Tiff.ReadMetadata
                // reaches the caller as thrown.
                throw;
            }
            catch (NotSupportedException)
            {
                throw;
            }

            return metadata;
        }
    }
}
