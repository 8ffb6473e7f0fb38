/*
 * Channel-mixing step that reports HighQuality whatever its description; equality and hash both
 * come from the description alone, so equal steps hash alike.
 */
namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Channel mixing step, always High quality, compared by description.
	/// </summary>
	public class ChannelMixingSignalPathElement : SignalPathElementBase, Api.ChannelMixingSignalPathElement
	{
		private readonly string _description;
		public ChannelMixingSignalPathElement(string description)
		{
			_description = description;
		}
		public string Description { get { return _description; } }
		public override Api.SignalPathQuality Quality { get { return Api.SignalPathQuality.HighQuality; } }
		public override string ToString ()
		{
			// A null description prints as "ChannelMixing " with a trailing space.
			return $"ChannelMixing {_description}";
		}
		public override int GetHashCode ()
		{
			// A null description throws when hashed.
			return _description.GetHashCode();
		}
		public override bool Equals (object o)
		{
			var o2 = o as ChannelMixingSignalPathElement;
			if (o2 == null)
				return false;
			// The comparison is ordinal, so "Mix" and "mix" make different steps.
			return o2._description == _description;
		}
	}
}
