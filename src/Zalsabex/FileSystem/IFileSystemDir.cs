namespace Zalsabex.FileSystem;

/// <summary>
/// A directory on one file system service, as that service's GetDir and MkDir hand it out and
/// take it back; each service reads its own directory class behind it.
/// </summary>
public interface IFileSystemDir
{
}
