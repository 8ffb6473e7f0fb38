
/*
 * Hands every caller the same lazily created AttachedFileSystem, whatever user is named.
 */
namespace Zalsabex.FileSystem;

public class AttachedFileSystemProvider : IFileSystemProvider
{
    AttachedFileSystem _fs;

    public IFileSystemService Use(string user)
    {
        if (_fs != null)
            return _fs;
        return _fs = new AttachedFileSystem();
    }
}
