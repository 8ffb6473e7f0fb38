/*
 * Holds setup options, with Default as one shared instance whose AvoidDisruption starts false.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal]
	public sealed class BeginSetupParameters
	{
		public static readonly BeginSetupParameters Default = new BeginSetupParameters ();

		public bool AvoidDisruption { get; set; }
	}
}
