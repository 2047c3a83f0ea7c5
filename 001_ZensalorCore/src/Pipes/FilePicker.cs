namespace Zensalor.Core.Pipes;

/// <summary>
/// The model of a file browser: the selected directory, what it holds and the selected file.
/// </summary>
public class FilePicker : ObservableObject
{
    private DirectoryInfo _selectedDirectory;
    private FileInfo _selectedFile;

    /// <param name="startDirectory">The directory shown first.</param>
    /// <param name="fileExtensions">The extensions of the files to show, such as ".tif"; none shows all files.</param>
    public FilePicker(string startDirectory, params string[] fileExtensions)
    {
        FileExtensions = fileExtensions;
        SelectedDirectory = new DirectoryInfo(startDirectory);
    }

    public IReadOnlyList<string> FileExtensions { get; }

    /// <summary>
    /// The subdirectories of the selected directory, then its files with one of the FileExtensions.
    /// </summary>
    public ObservableRangeCollection<FileSystemInfo> DirectoryContents { get; } = new();

    public DirectoryInfo SelectedDirectory
    {
        get => _selectedDirectory;
        set
        {
            _selectedDirectory = value;
            UpdateDirectoryContents();
            OnPropertyChanged();
        }
    }

    public FileInfo SelectedFile
    {
        get => _selectedFile;
        set => SetField(ref _selectedFile, value);
    }

    public void UpdateDirectoryContents()
    {
        var files = SelectedDirectory.GetFiles().Where(f =>
            FileExtensions.Count == 0 || FileExtensions.Contains(f.Extension, StringComparer.OrdinalIgnoreCase));
        DirectoryContents.Clear();
        DirectoryContents.AddRange(SelectedDirectory.GetDirectories().Concat<FileSystemInfo>(files));
    }
}
