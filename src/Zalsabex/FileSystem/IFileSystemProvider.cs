/*
 * Hands out a filesystem service for a given user name.
 */
namespace Zalsabex.FileSystem;

public interface IFileSystemProvider
{
	IFileSystemService Use(string user);
}
