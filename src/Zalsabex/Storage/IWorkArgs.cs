/*
 * Argument base for work items; WorkItem.Run copies the item's sequence number here before
 * invoking.
 */
namespace Zalsabex.Storage
{
	public abstract class IWorkArgs
	{
		public uint SequenceNumber { get; set; }
	}
}
