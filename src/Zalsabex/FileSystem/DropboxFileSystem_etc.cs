/*
 * Simple Dropbox directory and entry records. A directory prints as "DropboxDir:" plus its path,
 * or a placeholder when the path is null. Entries always report not hidden.
 */
namespace Zalsabex.FileSystem;

class DropboxFileSystemDir : IFileSystemDir
{
    public override string ToString()
    {
        return string.Format("DropboxDir:{0}", Path ?? "<<NULL>>");
    }

    public string Path { get; set; }
    public IFileSystemService Service { get; set; }
}

class DropboxFileSystemDirEntry : IFileSystemEntry
{
    public bool IsHidden
    {
        get { return false; }
    }

    public string Name { get; set; }
    public long Size { get; set; }
    public IFileSystemDir Directory { get; set; }
}
