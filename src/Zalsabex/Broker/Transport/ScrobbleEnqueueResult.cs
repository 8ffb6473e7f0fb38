namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Explains why a ZonePlayerBase.EnqueueScrobble call returned false.
	/// </summary>
	public enum ScrobbleEnqueueResult
	{
		/// <summary>
		/// Values are explicit, so stored or compared numbers keep their meaning if members are
		/// reordered.
		/// </summary>
		Queued				= 0,
		NoToken				= 1,
		NoMetadata			= 2,
	}
}
