// Stand-in for WinRT Windows.Storage.StorageFolder (Windows.winmd): a folder of the file system. Only Path.
namespace Windows.Storage
{
    /// <summary>
    /// A folder and its path.
    /// </summary>
    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The full path of the folder.
        /// </summary>
        public string Path { get; }
    }
}
