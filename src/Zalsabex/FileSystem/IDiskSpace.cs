/*
 * Contract reporting total and free space for a path, with success returned as a bool.
 */
namespace Zalsabex.FileSystem;

public interface IDiskSpace
{
	bool Get(string path, out ulong total, out ulong free);
}
