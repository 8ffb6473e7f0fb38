/*
 * Stateless phase-inversion step of a signal path, always rated Lossless.
 */
namespace Zalsabex.Broker.Transport
{
	public class InvertPhaseSignalPathElement : SignalPathElementBase, Api.InvertPhaseSignalPathElement
	{
		public InvertPhaseSignalPathElement()
		{
		}
		public override Api.SignalPathQuality Quality { get { return Api.SignalPathQuality.Lossless; } }
		public override string ToString ()
		{
			return $"InvertPhase";
		}
		public override int GetHashCode ()
		{
			// With no fields, every instance equals every other, so all share one constant hash.
			return 12345;
		}
		public override bool Equals (object o)
		{
			var o2 = o as InvertPhaseSignalPathElement;
			if (o2 == null)
				return false;
			return true
				;
		}
	}
}
