/*
 * Lists the states a file can hold before, during and after an import.
 */
namespace Zalsabex.Client.Models;

public enum FileStatus
{
	CantImport,
	NotImporting,
	Queued,
	InProgress,
	Imported,
	SkippedDuplicate,
	ImportFailed
}
