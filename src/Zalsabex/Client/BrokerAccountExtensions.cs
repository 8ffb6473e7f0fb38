/*
 * Lets an Account call GetCurrentProfile as an extension method, which passes it to BrokerAccount.
 */
using QuameRio;

namespace Zalsabex.Client
{
	public static class BrokerAccountExtensions
	{
		public static Zalsabex.Broker.Api.Profile GetCurrentProfile(this Zalsabex.Broker.Api.Account account) { return BrokerAccount.GetCurrentProfile(account); }
	}
}
