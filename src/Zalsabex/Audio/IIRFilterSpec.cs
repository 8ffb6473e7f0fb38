/*
 * Holds a cascade of biquad sections, as built by the Butterworth methods, plus an optional
 * channel; ToString prints a null Channel as empty.
 */
using System.Linq;

namespace Zalsabex.Audio
{
	public class IIRFilterSpec
	{
		public IIRFilterSpec()
		{
			SecondOrderSections = new System.Collections.Generic.List<IIR_SOS>();
		}

		public int? Channel { get; set; }

		public System.Collections.Generic.List<IIR_SOS> SecondOrderSections { get; set; }

		public override string ToString()
		{
			return "IIRFilterSpec[" + "Channel=" + Channel + ", " + string.Join(", ", SecondOrderSections.Select(x => x.ToString())) + "]";
		}
	}

}
