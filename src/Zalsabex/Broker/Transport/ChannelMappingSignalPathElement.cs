/*
 * Channel-mapping step that reports Lossless quality whatever its description; equality and hash
 * both come from the description alone, so equal steps hash alike.
 */
namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Channel mapping step, always Good quality, compared by description.
	/// </summary>
	public class ChannelMappingSignalPathElement : SignalPathElementBase, Api.ChannelMappingSignalPathElement
	{
		private readonly string _description;
		public ChannelMappingSignalPathElement(string description)
		{
			_description = description;
		}
		public string Description { get { return _description; } }
		public override Api.SignalPathQuality Quality { get { return Api.SignalPathQuality.Lossless; } }
		public override string ToString ()
		{
			return $"ChannelMapping {_description}";
		}
		public override int GetHashCode ()
		{
			// A null description throws when hashed.
			return _description.GetHashCode();
		}
		public override bool Equals (object o)
		{
			// Other types, even a mixing step with the same text, compare unequal here.
			var o2 = o as ChannelMappingSignalPathElement;
			if (o2 == null)
				return false;
			// String == is ordinal, and two null descriptions compare equal.
			return o2._description == _description;
		}
	}
}
