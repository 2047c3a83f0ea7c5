/*
 * Implements IFileSystem by passing each call straight to the matching File, Directory, FileStream
 * or FileInfo member, adding no checks of its own.
 */
using System.IO;

namespace Zensalor.Core.IO;

public class FileSystem : IFileSystem
{
    public Stream FileCreate(string path) => File.Create(path);

    public Stream FileOpenWrite(string path) => File.OpenWrite(path);

    public Stream FileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize) =>
        new System.IO.FileStream(path, mode, access, share, bufferSize);


    public void FileDelete(string path) => File.Delete(path);

    public bool FileExists(string path) => File.Exists(path);

    public bool DirectoryExists(string path) => Directory.Exists(path);

    public void CreateDirectory(string path) => Directory.CreateDirectory(path);

    public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

    /// <summary>
    /// Sets the read-only attribute through FileInfo, which throws FileNotFoundException when no
    /// file exists at the path.
    /// </summary>
    public void SetToReadOnly(string path)
    {
        var fileInfo = new FileInfo(path);
        fileInfo.IsReadOnly = true;
    }

    public bool IsReadOnly(string path) => new FileInfo(path).IsReadOnly;
}
