/*
 * Builds nine-byte lookup keys from a prefix byte and a 64-bit value, and supplies a null-tolerant
 * date conversion plus shared empty arrays for loaders.
 */
using System;
using Base;
using Eldelin.Broker.Api;
using Eldelin.ProtocolCommon;
using Eldelin.Msg.Metadata;
using Eldelin.Msg.Media;
using Zalsabex;

namespace Eldelin.Broker.Music
{
	static class DbUtil
	{
		/// <summary>
		/// Writes first at index 0 and val little-endian at indexes 1 to 8, so first=5, val=0x0102
		/// gives 5,0x02,0x01,0,0,0,0,0,0. The same cache array is returned on every call, so copy
		/// it before the next call; a non-null cache shorter than nine bytes throws.
		/// </summary>
		public static byte[] MakeKey( ref byte[] cache, byte first, long val )
		{
			if (cache == null) {
				cache = new byte[sizeof(long) + 1];
			}
			cache[0] = first;
			cache[1] = (byte)((val >> (0*8)) & 0xff);
			cache[2] = (byte)((val >> (1*8)) & 0xff);
			cache[3] = (byte)((val >> (2*8)) & 0xff);
			cache[4] = (byte)((val >> (3*8)) & 0xff);
			cache[5] = (byte)((val >> (4*8)) & 0xff);
			cache[6] = (byte)((val >> (5*8)) & 0xff);
			cache[7] = (byte)((val >> (6*8)) & 0xff);
			cache[8] = (byte)((val >> (7*8)) & 0xff);
			return cache;
		}
	}

	public static class LoadHelper
	{
		public static NullDateValue ConvertOptionalDate( Msg.Common.DateTime dt )
		{
			// A missing message date maps to NullDateValue.Empty instead of throwing.
			if ( dt is null )
				return NullDateValue.Empty;

			return dt.ToNullDateValue( );
		}

		public static readonly Guid[ ]          EmptyGuids          = Array.Empty< Guid >( );
		public static readonly string[ ]        EmptyStrings        = Array.Empty< string >( );
		public static readonly long[]           EmptyLongs          = Array.Empty<long>();
		public static readonly NullDateValue[ ] EmptyNullDateValues = Array.Empty< NullDateValue >( );
		public static readonly Sooid[]          EmptySooids         = Array.Empty<Sooid>();
		public static readonly Part[]           EmptyParts          = Array.Empty<Part>();
	}
}
