/*
 * Immutable crossfeed step of a signal path described only by a text description; its quality is
 * fixed at HighQuality, and equality and hashing rest on the description alone.
 */
namespace Zalsabex.Broker.Transport
{
	public class CrossfeedSignalPathElement : SignalPathElementBase, Api.CrossfeedSignalPathElement
	{
		private readonly string _description;
		public CrossfeedSignalPathElement(string description)
		{
			_description = description;
		}
		public string Description { get { return _description; } }
		public override Api.SignalPathQuality Quality { get { return Api.SignalPathQuality.HighQuality; } }
		public override string ToString ()
		{
			return $"Crossfeed {_description}";
		}
		public override int GetHashCode ()
		{
			return _description.GetHashCode();
		}
		public override bool Equals (object o)
		{
			var o2 = o as CrossfeedSignalPathElement;
			if (o2 == null)
				return false;
			return o2._description == _description;
		}
	}
}
