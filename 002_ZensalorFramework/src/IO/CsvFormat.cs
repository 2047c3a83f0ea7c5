/*
 * Chooses whether waveform CSV values are written as doubles or 16-bit integers.
 */
using System;

namespace Zensalor.Framework.IO
{
    public enum CsvFormat
    {
        Double,
        Int16
    }
}
