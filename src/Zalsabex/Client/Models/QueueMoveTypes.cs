/*
 * Names where a queue move inserts items and why a move is blocked.
 */
namespace Zalsabex.Client.Models
{
	public enum QueueMoveInsertion
	{
		Before,
		After,
		End
	}

	public enum QueueMoveBlocked
	{
		None,
		EmptySelection,
		InvalidIndex,
		CurrentSelected,
		NoCurrent,
		AlreadyInPlace,
	}
}
