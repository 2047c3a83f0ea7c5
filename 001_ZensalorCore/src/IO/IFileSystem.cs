namespace Zensalor.Core.IO
{
    /// <summary>
    /// Wraps file access so callers can supply another implementation, for example in tests.
    /// </summary>
    public interface IFileSystem
    {
        Stream FileCreate(string filePath);

        Stream FileOpenWrite(string filePath);

        /// <summary>
        /// Mirrors the arguments of the FileStream constructor, including buffer size and share
        /// mode.
        /// </summary>
        Stream FileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize);

        void FileDelete(string filePath);

        bool FileExists(string path);

        bool DirectoryExists(string path);

        void CreateDirectory(string path);

        void WriteAllText(string path, string contents);

        /// <summary>
        /// Sets the <paramref name="path"/> to be read only.
        /// </summary>
        void SetToReadOnly(string path);

        /// <summary>
        /// Determines whether the specified <paramref name="path"/> has a read-only access.
        /// </summary>
        bool IsReadOnly(string path);
    }
}
