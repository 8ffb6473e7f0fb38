/*
 * Stream format choices; STD is the zero default and None comes last.
 */
namespace Zalsabex.Broker.Api
{
	public enum QobuzStreamFormat
	{
		STD,
		LLS,
		SMR,
		SMRP,
		None
	}
}
