/*
 * Abstract base whose only member is a settable unsigned sequence number.
 */
namespace Eldelin.Storage {
	public abstract class IWorkArgs {

		public uint SequenceNumber { get; set; }
		
	}

}
