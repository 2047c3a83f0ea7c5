/*
 * Immutable named set of region rectangles, built either from a list or from a single rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zensalor.Core
{
    public class CameraPreset
    {
        public CameraPreset(string name, IReadOnlyList<Rectangle> regions)
        {
            Name = name;
            // A null list throws ArgumentNullException; an empty list is accepted here.
            Regions = regions ?? throw new ArgumentNullException(nameof(regions));
        }

        public CameraPreset(string name, Rectangle region)
        {
            Name = name;
            // Wraps the single rectangle in a one-element array.
            Regions = new Rectangle[] { region };
        }

        /// <summary>
        /// Leaves Name and Regions null.
        /// </summary>
        private CameraPreset()
        { }

        public string Name { get; }

        public IReadOnlyList<Rectangle> Regions { get; }
    }
}
