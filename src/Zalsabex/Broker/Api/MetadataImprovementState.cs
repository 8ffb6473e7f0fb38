/*
 * Improvement states; Idle is 0 and the default value.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum MetadataImprovementState
	{
		Idle,
		IdentifyingAlbum,
		HaltedUpdateNeeded,
	}
	#endregion
}
