/*
 * Repeat modes; Disabled is 0 and the default value.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum LoopMode
	{
		Disabled,
		Loop,
		LoopOne,
	}
	#endregion
}
