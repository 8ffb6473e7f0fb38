/*
 * Declares two DSP feature switches, RadianceDev and Sonarworks, both off unless a value is set
 * for their keys.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.dsp")]
public interface IDspBits : ITypedBitGroup
{
	[Bit("bit for radiance developers. Turns on the feature / fakes having a license.")]
	bool RadianceDev { get => false; }

	[Bit("enable sonarworks in dsp")]
	bool Sonarworks { get => false; }
}
