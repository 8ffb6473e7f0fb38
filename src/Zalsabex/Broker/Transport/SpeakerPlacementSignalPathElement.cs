/*
 * Immutable speaker-placement step of a signal path holding an optional mode string and a quality
 * rating; ToString prints only the type name, while Equals and GetHashCode use both fields.
 */
namespace Zalsabex.Broker.Transport
{
	public class SpeakerPlacementSignalPathElement : SignalPathElementBase, Api.SpeakerPlacementSignalPathElement
	{
		private readonly string _mode;
		private readonly Api.SignalPathQuality _quality;
		public SpeakerPlacementSignalPathElement(Api.SignalPathQuality quality, string mode = null)
		{
			_quality = quality;
			_mode = mode;
		}
		public string Mode { get { return _mode; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			return $"SpeakerPlacement";
		}
		public override int GetHashCode ()
		{
			// A null mode hashes as an empty string, so null and "" share a hash though Equals
			// tells them apart.
			return (_mode ?? "").GetHashCode()
				^ _quality.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as SpeakerPlacementSignalPathElement;
			if (o2 == null)
				return false;
			return o2._mode == _mode
				&& o2._quality == _quality
				;
		}
	}
}
