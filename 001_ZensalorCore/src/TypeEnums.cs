/*
 * Enumerations naming data block types, signal encodings and image formats. DataTypes carries
 * explicit numeric codes, while the other two number their members from zero in declared order.
 */
namespace Zensalor.Core
{
    /// <summary>
    /// Data Type of a BNF data block
    /// </summary>
    public enum DataTypes
    {
        UNKNOWN = 0,
        WAVEFORM = 7425,
        SPECTRUM = 7426,
        XYDATA = 11521,
        SPATIOTEMPORAL = 11523,
        TIMEFREQUENCY = 11524,
        SCALAR = 11525,
        VELOCITY = 11526,
        ANNOTATIONS = 11527,
        PHASEDATA = 15618,
    }

    public enum SignalFormats
    {
        Raw,
        MC05,
        ESTM8,
        ESTM9,
    }

    public enum ImageFormats
    {
        RAW,
        TIFF,
        GSD
    }
}
