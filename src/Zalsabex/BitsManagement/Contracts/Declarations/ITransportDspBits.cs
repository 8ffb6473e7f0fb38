/*
 * Declares two open headphone database switches, both off by default: one uses built-in dummy data
 * in place of the real source, and one logs where presets came from.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.transport.dsp")]
public interface ITransportDspBits : ITypedBitGroup
{
	[Bit("Turn on this bit to use dummy data for testing before GitHub is populated")]
	bool OhdDummyData { get => false; }

	[Bit("[INFERRED] Log the open headphone database: which source the preset database came from (the built-in test data, a local file, the network, or the etag cache), how many vendors, products and presets it yielded, and every preset selection.")]
	bool OhdDebug { get => false; }
}
