namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.transport.welratra")]
[Tombstone("renew_subscriptions")]
public interface ITransportWelratraBits : ITypedBitGroup
{
	/// <summary>
	/// Example: stereo 16-bit at 44100 Hz gives a base rate of 2*2*44100 = 176400 bytes per second;
	/// -1 turns the limit off for Welratra.
	/// </summary>
	[Bit("[INFERRED] Limit the HTTP audio feed to a Welratra or GALVELIN zone to this ratio times a base rate, with a sleep between buffers. The base rate is bytes per frame times channels times sample rate, so for stereo it is twice the PCM rate. -1 turns this off for Welratra; a GALVELIN zone then uses a fixed worst-case rate. Zalsabex reads the value on each request.")]
	double ThrottleRatio { get => -1; }
}
