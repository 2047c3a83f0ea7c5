/*
 * Saves a single frame or a whole image sequence as TIFF through the injected file system, leaving
 * the byte layout to Tiff.Write.
 */
using Zensalor.Core.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zensalor.Core.IO
{
    public class TiffWriter : ImageSequenceWriter
    {
        public TiffWriter(IFileSystem fs) : base(fs)
        {
        }
        public TiffWriter()
        {
        }

        public void Save(string filePath, Frame frame)
        {
            using (Stream s = _fs.FileCreate(filePath))
            {
                Tiff.Write(s, frame);
            }
        }

        public override void Write(string filePath, ImageSequence images, IEnumerable<Waveform> signals, IProgress<double> progress, CancellationToken cancelToken = default(CancellationToken))
        {
            using (Stream s = _fs.FileCreate(filePath))
            {
                // WriteMetadataFile runs even when Tiff.Write returned early on cancellation, and
                // while the image stream is still open.
                Tiff.Write(s, images, progress, cancelToken);

                //We save the metadata separately now.
                WriteMetadataFile(filePath, images.Metadata);
            }
        }
    }
}
