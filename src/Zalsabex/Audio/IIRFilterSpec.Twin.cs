/*
 * Describes an IIR filter as an optional channel number plus an ordered list of second-order
 * sections, each holding five coefficients A1, A2, B0, B1 and B2, and renders both as text.
 */
namespace Zalsabex.Audio;

using System.Collections.Generic;
using System.Linq;



public class IIRFilterSpec {
	public IIRFilterSpec() {
		// Starting with an empty list lets ToString run before any section is added, since Select
		// would throw on a null list.
		SecondOrderSections = new List<IIR_SOS>();
	}

	public int? Channel {
		get; set;
	}

	public List<IIR_SOS> SecondOrderSections {
		get; set;
	}

	public override string ToString() => $"IIRFilterSpec[Channel={Channel}, {string.Join(", ", SecondOrderSections.Select(x => x.ToString()))}]";
}

public class IIR_SOS
{
	public double A1 { get; set; }
	public double A2 { get; set; }
	public double B0 { get; set; }
	public double B1 { get; set; }
	public double B2 { get; set; }

	public override string ToString() => $"SOS[A1={A1}, A2={A2}, B0={B0}, B1={B1}, B2={B2}]";
}
