/*
 * Holds plain [ByVal] data: four string settings with a copy method, three boolean switches, and
 * an empty options class.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal]
	public sealed class CIFSConfig
	{
		public CIFSConfig() { }
		public string NetworkPath { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string Workgroup { get; set; }

		/// <summary>
		/// Clone
		/// </summary>
		public CIFSConfig Clone()
		{
			// A shallow copy is enough here because all four properties are immutable strings.
			var clone = (CIFSConfig)MemberwiseClone();
			return clone;
		}
	}

	[ByVal]
	public sealed class GetDrivesOptions
	{
		public bool EnableDropbox { get; set; }
		public bool EnableShares { get; set; }
		public bool EnableAttached { get; set; }
	}
	
	[ByVal]
	public sealed class GetEntriesOptions
	{
	}
}
