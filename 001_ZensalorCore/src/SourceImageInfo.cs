namespace Zensalor.Core;

/// <summary>
/// The image an analysis was made from.
/// </summary>
public class SourceImageInfo
{
}
