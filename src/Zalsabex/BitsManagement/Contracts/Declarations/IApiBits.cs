/*
 * Declares the broker API settings as interface properties whose getter bodies give the defaults,
 * under the prefix in BitGroup; each Bit attribute holds the description shown to operators.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.api")]
public interface IApiBits : ITypedBitGroup
{
	[Bit("allows ZalsabexApi clients to send logs to VelneNia to be saved in the VelneNia logs, to allow debugging for display zones on televisions.")]
	bool ClientLogEnabled { get => false; }

	/// <summary>
	/// Crestron and Control4 differ only in which extension they unlock, and both default to off.
	/// </summary>
	[Bit("Support for Crestron extensions is enabled on Nucleus and Nucleus+ always. This bit allows it to be enabled for others (e.g. developers, qa, etc) on any hardware")]
	bool Crestron { get => false; }

	[Bit("Support for Control4 extensions is enabled on Nucleus and Nucleus+ always. This bit allows it to be enabled for others (e.g. developers, qa, etc) on any hardware")]
	bool Control4 { get => false; }

	/// <summary>
	/// SendZeroWaveform is the only setting in this group that defaults to true, so omitting the
	/// waveform key takes an explicit false.
	/// </summary>
	[Bit("When a zone has no waveform data, send a fabricated all-zero waveform array instead of omitting the key. The zeros are load-bearing for legacy Cast receivers, such as 2015 Nvidia Shield TVs and 2015-17 ARCAM AVRs. On a null waveform these receivers wedge with no progress bar, and omitting the key does not recover them either. They are in the field and cannot be updated. Zalsabex's own display clients read an all-zero array as no waveform, so the zeros are harmless there. Turning this off is the per-broker escape hatch that omits the key; do not use it without re-verifying those receivers.")]
	bool SendZeroWaveform { get => true; }
}
