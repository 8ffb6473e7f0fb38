/*
 * Values are declared from high to low; NONE is 0 and therefore the default.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum ZenvenexStreamFormat
	{
		BEST = 2,
		AAC = 1,
		NONE = 0,
	}
	#endregion
}
