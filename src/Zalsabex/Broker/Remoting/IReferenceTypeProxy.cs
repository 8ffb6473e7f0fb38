/*
 * A proxy exposes its context and object id, and takes events by id.
 */
namespace Zalsabex.Broker.Remoting
{
	public interface IReferenceTypeProxy
	{
		IRemotingContext Context { get; }
		long ObjectId { get; }
		void NotifyEvent(int eid, byte[] args, ref int pos);
	}
}
