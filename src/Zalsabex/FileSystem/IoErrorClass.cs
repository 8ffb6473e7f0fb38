/*
 * Coarse categories an I/O error can be sorted into, for example disk full.
 */
namespace Zalsabex.FileSystem;

public enum IoErrorClass
{
	Unclassified,
	DiskFull,
	Other
}
