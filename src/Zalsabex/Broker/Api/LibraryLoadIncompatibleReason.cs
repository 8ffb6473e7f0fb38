/*
 * Reasons a library load is judged incompatible; Unknown is 0 and so the default.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum LibraryLoadIncompatibleReason
	{
		Unknown,
		NewerBuild,
		CannotOpen,
	}
	#endregion
}
