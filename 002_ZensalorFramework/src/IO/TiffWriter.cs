/*
 * Saves a whole sequence or a single frame through Tiff, using the path given at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Zensalor.Core;

namespace Zensalor.Framework.IO
{
    public class TiffWriter : ObservableObject, IImageSequenceWriter
    {
        private string _filePath;

        public TiffWriter(string filePath)
        {
            // Null and empty paths are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException();
            }
            _filePath = filePath;
        }

        /// <summary>
        /// Writes to the path exactly as given and returns its file name as the only file produced.
        /// </summary>
        public IReadOnlyList<string> Save(ImageSequence sequence, IProgress<ProgressInfo> progress, CancellationToken cancelToken)
        {
            var tiff = new Tiff();
            tiff.Write(sequence, _filePath, progress, cancelToken);
            return new[] { Path.GetFileName(_filePath) };
        }

        public void Save(Frame frame)
        {
            // Appends '.tif' to the stored path, so a path already ending in .tif becomes
            // name.tif.tif.
            var fileName = _filePath + ".tif";
            var tiff = new Tiff();
            tiff.Write(frame, fileName);
        }
    }

}
