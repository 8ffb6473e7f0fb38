using System.Net;

namespace Zalsabex.MultiNAT
{
	/// <summary>
	/// Represents the result of calling the asynchronous port mapping methods
	/// </summary>
	public struct MapResult
	{
		/// <summary>
		/// When Success is false, Error holds the reason. RoutersMapped can be compared with
		/// RoutersDetected to see partial coverage.
		/// </summary>
		public bool Success;
		public MapError Error;
		public string ExternalIP;
		public IPAddress LocalIP;
		public int RoutersDetected;
		public int RoutersMapped;
	}
}
