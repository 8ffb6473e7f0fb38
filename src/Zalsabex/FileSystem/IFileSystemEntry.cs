/*
 * Entry kinds, plus the name, size, containing directory and hidden flag that each entry exposes.
 */
namespace Zalsabex.FileSystem;

public enum FileSystemEntryType
{
	Other,
	Directory,
	File
}

public interface IFileSystemEntry
{
	string Name { get; }

	long Size { get; }

	IFileSystemDir Directory { get; }

	bool IsHidden { get; }
}
