namespace Zensalor.Core;

/// <summary>
/// The .json sidecar of a data file that holds no metadata of its own, such as a .dat waveform.
/// </summary>
public class FileMetadata
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public HashSet<string> Tags { get; set; }

    public string Comment { get; set; }

    public List<string> History { get; set; }

    public DateTime DateCreated { get; set; }
}
