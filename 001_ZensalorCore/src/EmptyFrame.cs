/*
 * A frame of the given size and bit depth whose pixels are all zero.
 */
using Zensalor.Core.Drawing;

namespace Zensalor.Core;

public class EmptyFrame : Frame
{
    public EmptyFrame(int w, int h, int bitDepth = 16) : base(bitDepth, w, h)
    {

    }
}
