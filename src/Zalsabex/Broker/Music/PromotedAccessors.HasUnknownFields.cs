/*
 * Casts a message to the class its one-byte record type names and reports whether it carries
 * unknown fields; unsupported types throw.
 */
using System;

namespace Zalsabex.Broker.Music
{
	internal static partial class PromotedAccessors
	{
		public static bool HasUnknownFields(byte recordtype, global::Messaging.IMessage msg)
		{
			switch(recordtype)
			{
			case 20: // LocalTrack
				// The cast throws if msg is not of the type matching its record type.
				return ((MusicDb.LocalTrack)msg).HasUnknownFields;
			case 40: // TrackOverlay
				return ((MusicDb.TrackOverlay)msg).HasUnknownFields;
			default:
				throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a record type that covers every field");
			}
		}
	}
}
