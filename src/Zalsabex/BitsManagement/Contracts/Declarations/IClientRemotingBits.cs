/*
 * Declares a client-side latency analytics switch, separate from the same-named one in
 * IRemotingBits because the group prefixes differ.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.client.remoting")]
public interface IClientRemotingBits : ITypedBitGroup
{
	[Bit("if true, send an analytics event for each call from zalsabex remote to velnenia that reports number of milliseconds between request and response.")]
	bool LatencyAnalyticsEnabled { get => false; }
}
