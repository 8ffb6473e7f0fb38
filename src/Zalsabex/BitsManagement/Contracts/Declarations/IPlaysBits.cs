/*
 * Declares one testing threshold, in seconds per its Unit attribute, with a default of 0.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.plays")]
public interface IPlaysBits : ITypedBitGroup
{
	[Bit("For testing RRD-702: After X seconds, the currently playing song will be allowed to be logged in to My History, to last.fm scrobbler, and to ListenBrainz scrobbler")]
	[Unit("s")]
	int TestingThresholdSeconds { get => 0; }
}
