/*
 * Reads and writes the library's binary record fields. Readers take a byte array and advance a
 * shared position, while writers append to a stream. Optional values carry a presence flag before
 * the payload, and lists carry an integer count before their items. Each reader must consume
 * fields in exactly the order its writer emitted them, since nothing in the stream marks field
 * boundaries. Zero-length lists read back as shared empty arrays rather than new allocations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Msg.Media;
using Eldelin.Msg.Metadata;
using Eldelin.Msg.Utils;
using Eldelin.ProtocolCommon;
using Zalsabex;

namespace Eldelin.Broker.Music
{
	internal static class MusicBinaryHelper
	{
		/// <summary>
		/// A false flag returns null and leaves pos just past the flag. A true flag hands the
		/// remaining bytes to InstrumentationData to parse from pos.
		/// </summary>
		public static InstrumentationData ReadOptionalInstrumentation( byte[] r, ref int pos )
		{
			return BinaryHelper.ReadBoolean( r, ref pos ) ? new InstrumentationData( r, ref pos ) : null;
		}

		public static void WriteOptionalInstrumentation( InstrumentationData i, Stream ms )
		{
			BinaryHelper.WriteBoolean( i != null, ms );
			if ( i != null )
				i.WriteTo( ms );
		}

		/// <summary>
		/// The non-optional pair writes no flag, so this can only read data written by
		/// WriteInstrumentation, not by the optional writer.
		/// </summary>
		public static InstrumentationData ReadInstrumentation( byte[] r, ref int pos )
		{
			return new InstrumentationData( r, ref pos );
		}

		/// <summary>
		/// Expects a non-null value; absent instrumentation must go through
		/// WriteOptionalInstrumentation.
		/// </summary>
		public static void WriteInstrumentation( InstrumentationData i, Stream ms )
		{
			i.WriteTo( ms );
		}

		/// <summary>
		/// The layout is an integer count n, then n entries, each written as SystemName, Number,
		/// IsPartial.
		/// </summary>
		internal static void WriteCatalogNumberList( CatalogNumberData[ ] list, Stream ms )
		{
			var n = list.Length;

			BinaryHelper.WriteInteger( n, ms );

			for ( int i = 0; i < n; i++ )
			{
				WriteCatalogNumber( list[ i ], ms );
			}
		}

		internal static CatalogNumberData[ ] ReadCatalogNumberList( byte[ ] r, ref int pos )
		{
			var n = BinaryHelper.ReadInteger( r, ref pos );
			if ( n == 0 )
				// let's not allocate (nonzero) memory for a zero-length array.
				return EmptyArray<CatalogNumberData>.Instance;

			var list = new CatalogNumberData[ n ];

			for ( int i = 0; i < n; i++ )
			{
				list[ i ] = ReadCatalogNumber( r, ref pos );
			}

			return list;
		}

		/// <summary>
		/// The field order here must match WriteCatalogNumber exactly.
		/// </summary>
		static CatalogNumberData ReadCatalogNumber( byte[ ] r, ref int pos )
		{
			return new CatalogNumberData( )
			       {
				       SystemName = BinaryHelper.ReadString( r, ref pos ),
				       Number     = BinaryHelper.ReadString( r, ref pos ),
				       IsPartial  = BinaryHelper.ReadBoolean( r, ref pos )
			       };
		}

		static void WriteCatalogNumber( CatalogNumberData      cat, Stream ms )
		{
			BinaryHelper.WriteString( cat.SystemName, ms );
			BinaryHelper.WriteString( cat.Number, ms );
			BinaryHelper.WriteBoolean( cat.IsPartial, ms );
		}

		internal static void WriteCreditList( CreditData[ ] list, Stream ms )
		{
			var n = list.Length;

			BinaryHelper.WriteInteger( n, ms );

			for ( int i = 0; i < n; i++ )
			{
				WriteCredit( list[ i ], ms );
			}
		}

		internal static CreditData[ ] ReadCreditList( byte[ ] r, ref int pos )
		{
			var n = BinaryHelper.ReadInteger( r, ref pos );
			if ( n == 0 )
				// let's not allocate (nonzero) memory for a zero-length array.
				return EmptyArray<CreditData>.Instance;

			var list = new CreditData[ n ];

			for ( int i = 0; i < n; i++ )
			{
				list[ i ] = ReadCredit( r, ref pos );
			}

			return list;
		}

		/// <summary>
		/// Reads Role, then PerformerId as a long, then the credit type as a single byte. The
		/// writer casts the enum to byte, so only values 0 to 255 round-trip.
		/// </summary>
		static CreditData ReadCredit( byte[ ] r, ref int pos )
		{
			return new CreditData( )
			       {
				       Role        = BinaryHelper.ReadString( r, ref pos ),
				       PerformerId = BinaryHelper.ReadLong( r, ref pos ),
				       Type        = (CreditType)BinaryHelper.ReadByte( r, ref pos )
			       };
		}

		static void WriteCredit( CreditData credit, Stream ms )
		{
			BinaryHelper.WriteString( credit.Role, ms );
			BinaryHelper.WriteLong( credit.PerformerId, ms );
			BinaryHelper.WriteByte( (byte)credit.Type, ms );
		}

		/// <summary>
		/// Both streaming dates use the optional date encoding, so either one can be absent on its
		/// own.
		/// </summary>
		static TrackRightsData ReadTrackRights( byte[ ] r, ref int pos )
		{
			return new TrackRightsData( )
			       {
				       AllowStreaming      = BinaryHelper.ReadBoolean( r, ref pos ),
				       StreamingStartDate  = BinaryHelper.ReadOptionalDateTime( r, ref pos ),
				       StreamingEndDate    = BinaryHelper.ReadOptionalDateTime( r, ref pos ),
			       };
		}

		static void WriteTrackRights( TrackRightsData data, Stream ms )
		{
			BinaryHelper.WriteBoolean( data.AllowStreaming, ms );
			BinaryHelper.WriteOptionalDateTime( data.StreamingStartDate, ms );
			BinaryHelper.WriteOptionalDateTime( data.StreamingEndDate, ms );
		}

		public static void WriteOptionalTrackRights( TrackRightsData data, Stream ms )
		{
			BinaryHelper.WriteBoolean( data != null, ms );
			if ( data != null )
				WriteTrackRights( data, ms );
		}

		public static TrackRightsData ReadOptionalTrackRights( byte[ ] r, ref int pos )
		{
			return BinaryHelper.ReadBoolean( r, ref pos ) ? ReadTrackRights( r, ref pos ) : null;
		}

		/// <summary>
		/// PerformerType is stored as a full integer, so any enum value round-trips unchanged.
		/// </summary>
		internal static PerformerType ReadPerformerType( byte[] r, ref int pos )
		{
			return (PerformerType) BinaryHelper.ReadInteger( r, ref pos );
		}

		internal static void WritePerformerType( PerformerType performerType, Stream ms )
		{
			BinaryHelper.WriteInteger( (int) performerType, ms );
		}

		internal static NullDateValue ReadNullDateValue( byte[ ] r, ref int pos )
		{
			return NullDateValue.FromBinary( BinaryHelper.ReadULong( r, ref pos ) );
		}

		/// <summary>
		/// An absent range reads back as YearRangeValue.Empty after consuming only the flag.
		/// </summary>
		internal static YearRangeValue ReadYearRange( byte[] r, ref int pos )
		{
			if ( BinaryHelper.ReadBoolean(r, ref pos ) ) {
				int startYear = BinaryHelper.ReadInteger(r, ref pos);
				int length = BinaryHelper.ReadInteger( r, ref pos );
				return new YearRangeValue( startYear, length );
			}
			else {
				return YearRangeValue.Empty;
			}
		}

		/// <summary>
		/// A range without a value writes only false. Otherwise it writes true, StartYear and
		/// Length, in the order ReadYearRange expects.
		/// </summary>
		internal static void WriteYearRange( YearRangeValue r, Stream ms )
		{
			if ( r.HasValue ) {
				BinaryHelper.WriteBoolean( true, ms );
				BinaryHelper.WriteInteger( r.StartYear, ms );
				BinaryHelper.WriteInteger( r.Length, ms );
			} else {
				BinaryHelper.WriteBoolean( false, ms );
			}
		}

		internal static void WriteNullDateValue( NullDateValue nullDate, Stream ms )
		{
			BinaryHelper.WriteULong( NullDateValue.ToBinary( nullDate ), ms );
		}

		/// <summary>
		/// A hash is written as exactly 20 raw bytes with no length prefix, so readers advance pos
		/// by 20 themselves.
		/// </summary>
		internal static void WriteSHA1Hash( SHA1Hash hash, Stream ms )
		{
			ms.Write( hash.ToByteArray( ), 0, 20 );
		}

		internal static SHA1Hash ReadSHA1Hash( byte[] r, ref int pos )
		{
			var data = new SHA1Hash( r, pos );
			pos += 20;
			return data;
		}

		/// <summary>
		/// Uses a raw 0 or 1 byte as the presence flag rather than BinaryHelper.WriteBoolean, and
		/// ReadOptionalSHA1Hash reads that flag directly from r.
		/// </summary>
		internal static void WriteOptionalSHA1Hash( SHA1Hash? hash, Stream ms )
		{
			if ( hash == null ) {
				ms.WriteByte( 0 );
				return;
			}
			ms.WriteByte( 1 );
			ms.Write( hash.Value.ToByteArray( ), 0, 20 );
		}

		internal static SHA1Hash? ReadOptionalSHA1Hash( byte[] r, ref int pos )
		{
			// Any nonzero flag byte counts as present. pos always advances past the flag, and past
			// 20 more bytes when a hash follows.
			var flag = r[pos++];
			if ( flag == 0 )
				return null;

			var data = new SHA1Hash( r, pos );
			pos += 20;

			return data;
		}

		/// <summary>
		/// Reads a count, then n 20-byte hashes back to back; for example, n=3 consumes the count
		/// plus 60 bytes.
		/// </summary>
		public static SHA1Hash[ ] ReadSHA1HashList( byte[ ] r, ref int pos )
		{
			var n = BinaryHelper.ReadInteger( r, ref pos );
			if ( n == 0 )
				// let's not allocate (nonzero) memory for a zero-length array.
				return EmptyArray<SHA1Hash>.Instance;

			var list = new SHA1Hash[ n ];

			for ( int i = 0; i < n; i++ )
			{
				list[ i ] = ReadSHA1Hash( r, ref pos );
			}

			return list;
		}

		public static void WriteSHA1HashList( SHA1Hash[ ] list, Stream ms )
		{
			var n = list.Length;

			BinaryHelper.WriteInteger( n, ms );

			for ( int i = 0; i < n; i++ )
			{
				WriteSHA1Hash( list[ i ], ms );
			}
		}

		/// <summary>
		/// Each date is stored as the ulong binary form produced by NullDateValue.ToBinary.
		/// </summary>
		public static NullDateValue[ ] ReadNullDateValueList( byte[ ] r, ref int pos )
		{
			var n = BinaryHelper.ReadInteger( r, ref pos );
			if ( n == 0 )
				// let's not allocate (nonzero) memory for a zero-length array.
				return EmptyArray<NullDateValue>.Instance;

			var list = new NullDateValue[ n ];

			for ( int i = 0; i < n; i++ )
			{
				list[ i ] = ReadNullDateValue( r, ref pos );
			}

			return list;
		}

		public static void WriteNullDateValueList( NullDateValue[ ] list, Stream ms )
		{
			var n = list.Length;

			BinaryHelper.WriteInteger( n, ms );

			for ( int i = 0; i < n; i++ )
			{
				WriteNullDateValue( list[ i ], ms );
			}
		}
		/// <summary>
		/// A zero count returns null, not an empty lookup, which matches the writer emitting 0 for
		/// a null lookup. Otherwise each entry is read as Languages, Text, IsNative, SortKey, and
		/// the array is converted to an API lookup using type.
		/// </summary>
		public static LocalizedTextLookup ReadLocalizedTextData( byte[ ] r, ref int pos, string type )
		{
			int length = BinaryHelper.ReadInteger( r, ref pos );
			if ( length == 0 )
				return null;

			var texts = new Msg.Metadata.LocalizedText[ length ];

			for ( var i = 0; i < length; i++ )
			{
				texts[ i ] = new Msg.Metadata.LocalizedText
				             {
					             Languages = BinaryHelper.ReadStringList( r, ref pos ),
					             Text      = BinaryHelper.ReadString( r, ref pos ),
					             IsNative  = BinaryHelper.ReadBoolean( r, ref pos ),
					             SortKey   = BinaryHelper.ReadOptionalString( r, ref pos )
				             };
			}

			return LibraryUtils.ConvertLocalizedTextToApi( texts, type, false );
		}

		public static void WriteLocalizedTextData( LocalizedTextLookup ltl, Stream ms )
		{
			// An empty but non-null lookup also writes a count of 0, so it reads back as null.
			var texts = ltl?.List.ToArray( ) ?? new Api.LocalizedText[ 0 ];
			var count = texts.Length;

			BinaryHelper.WriteInteger( count, ms );

			for ( var i = 0; i < count; i++ )
			{
				BinaryHelper.WriteStringList( texts[ i ].Languages, ms );
				BinaryHelper.WriteString( texts[ i ].Text, ms );
				BinaryHelper.WriteBoolean( texts[ i ].IsNative, ms );
				BinaryHelper.WriteOptionalString( texts[ i ].SortKey, ms );
			}
		}
	}
}
