/*
 * Counts how many fixed-length packets are owed to keep pace with real time since construction.
 * For example, with 0.008 s packets, 0.02 s elapsed and nothing sent, Math.Ceiling(2.5) gives 3;
 * the caller calls Sent once per packet.
 */
using System;

namespace Zalsabex.Broker.Transport
{
	internal sealed class AirPlayPacketPacer
	{
		private TimeProvider _clock;

		private double _packetSeconds;

		private readonly long _start;

		private double _sentSeconds;

		public AirPlayPacketPacer(TimeProvider clock, double packetSeconds)
		{
			_clock = clock;
			_packetSeconds = packetSeconds;
			_start = _clock.GetTimestamp();
		}

		public int PacketsDue()
		{
			double num = _clock.GetElapsedTime(_start).TotalSeconds - _sentSeconds;
			if (!(num > 0.0))
			{
				return 0;
			}
			return (int)Math.Ceiling(num / _packetSeconds);
		}

		public void Sent()
		{
			_sentSeconds += _packetSeconds;
		}
	}
}
