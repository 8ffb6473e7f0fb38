/*
 * Declares UPnP transport settings: two stream-end switches, one on and one off by default, and an
 * SSDP message trace that is off by default.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.transport.upnp")]
public interface ITransportUpnpBits : ITypedBitGroup
{
	[Bit("Decide that a FLAC stream to a UPnP device has ended when nothing is left to send and the encoder is finished. Without it, Zalsabex decides from short reads in the encoder only. That misses a stream that has run dry, so Zalsabex waits on a stream the device has already finished pulling.")]
	bool EnableDidStreamEndFix { get => true; }

	/// <summary>
	/// Example: once sending has finished, a GALVELIN zone whose position reads the same for six
	/// seconds ends the stream only when this is on; otherwise it keeps polling.
	/// </summary>
	[Bit("Let a GALVELIN zone end the stream when its position has stayed the same for six seconds and Zalsabex has finished sending the stream. Without it, a GALVELIN keeps polling through a frozen position. Other UPnP devices always end the stream, as a lost endpoint, in this case.")]
	bool EnableGalvelinPositionTimerFix { get => false; }

	[Bit("set to true to print every SSDP message received, and a reason for ignoring it if applicable. This is equivalent to -upnpdiscovery, it used to be called -sonosdiscovery and -kefdiscovery")]
	bool DiscoveryDebug { get => false; }
}
