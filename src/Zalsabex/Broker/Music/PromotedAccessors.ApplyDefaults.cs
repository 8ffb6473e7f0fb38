using System;
using MusicDb;
using Messaging;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Read-time defaults for promoted Music records, keyed by the record type byte.
/// A column an older record lacks is filled with its intended default value
/// (a local track without IsDeleted reads as not deleted).
/// </summary>
internal static partial class PromotedAccessors
{
	public static void ApplyDefaults(byte recordtype, IMessage msg)
	{
		switch (recordtype)
		{
			case 20:
				// The cast throws when msg is not a LocalTrack, so type 20 must always carry one.
				var lt = (LocalTrack)msg;
				// Only a missing value is filled; a stored true or false is kept.
				if (!lt.IsDeleted.HasValue) { lt.IsDeleted = false; }
				break;
			case 1:
			case 40:
				break;
			default:
				// Unknown record types are rejected rather than passed through unchanged.
				throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a promoted record type with columns");
		}
	}
}
