/*
 * Holds one status report as public mutable fields with no logic; callers fill and read the fields
 * directly, and nothing here validates or relates them.
 */
using Eldelin.Broker.Transport;

namespace Eldelin.Broker.Transport
{
	public class SqueezeboxStat
	{
		public string EventCode;

		public int CrLfCount;

		public char MasInitialized;

		public int MasMode;

		public int BufferSize;

		public int BufferFullness;

		public long BytesRecieved;

		public int WirelessSignal;

		public uint Jiffies;

		public bool HasExtendedFields;

		public int OutputBufferSize;

		public int OutputBufferFullness;

		public int ElapsedSeconds;

		public int Voltage;

		public uint ElapsedMilliseconds;

		public uint ServerTimestamp;

		public int ErrorCode;

		/// <summary>
		/// Leaves every field at its default: null EventCode, zero numbers, '\0' for MasInitialized
		/// and false for HasExtendedFields.
		/// </summary>
		public SqueezeboxStat()
		{
		}
	}
}
