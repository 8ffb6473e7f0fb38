/*
 * Builds a message for record type 20 or 40 from either an object array indexed by column or the
 * current row of a cursor. Both overloads throw Corrupt when a required key column is null,
 * convert key columns with FromKeyTail, and reject enum text that names no member. Any other
 * record type throws ArgumentOutOfRangeException.
 */
namespace Zalsabex.Broker.Music
{
	internal static partial class PromotedAccessors
	{
		public static global::Messaging.IMessage Create(byte recordtype, object[] parent)
		{
			switch (recordtype)
			{
				case 20:
				{
					MusicDb.LocalTrack m = new MusicDb.LocalTrack();
					// A null key column throws rather than yielding a track without an id; the
					// same check guards AlbumId at index 64.
					if (parent[0] == null) throw Corrupt(recordtype, "TrackId");
					m.TrackId = FromKeyTail(parent[0]);
					if (parent[64] == null) throw Corrupt(recordtype, "AlbumId");
					m.AlbumId = FromKeyTail(parent[64]);
					MusicDb.MetadataLookupStatus p0;
					// A null status column is accepted; non-null text must parse as a
					// MetadataLookupStatus (Enum.TryParse also accepts numeric text), else
					// UnknownEnumName is thrown.
					if (parent[33] != null && !global::System.Enum.TryParse<MusicDb.MetadataLookupStatus>((string)parent[33], out p0)) throw UnknownEnumName(recordtype, "MetadataLookupStatus");
					MusicDb.FileFormat p1;
					if (parent[51] != null && !global::System.Enum.TryParse<MusicDb.FileFormat>((string)parent[51], out p1)) throw UnknownEnumName(recordtype, "Format");
					return m;
				}
				case 40:
				{
					MusicDb.TrackOverlay m = new MusicDb.TrackOverlay();
					if (parent[0] == null) throw Corrupt(recordtype, "TrackId");
					m.TrackId = FromKeyTail(parent[0]);
					return m;
				}
				default:
					// For example, record type 30 is rejected here.
					throw new global::System.ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a record type that covers every field");
			}
		}

		/// <summary>
		/// Reads the same column indexes as the array overload, so the two must change together.
		/// </summary>
		public static global::Messaging.IMessage Create(byte recordtype, global::Sqlite.Kv.RecordCursor c)
		{
			global::Sqlite.Kv.RowReader r = c;
			switch (recordtype)
			{
				case 20:
				{
					MusicDb.LocalTrack m = new MusicDb.LocalTrack();
					if (r.IsNull(0)) throw Corrupt(recordtype, "TrackId");
					m.TrackId = FromKeyTail(r.Blob(0));
					if (r.IsNull(64)) throw Corrupt(recordtype, "AlbumId");
					m.AlbumId = FromKeyTail(r.Blob(64));
					MusicDb.MetadataLookupStatus p0;
					if (!r.IsNull(33) && !global::System.Enum.TryParse<MusicDb.MetadataLookupStatus>(r.Text(33), out p0)) throw UnknownEnumName(recordtype, "MetadataLookupStatus");
					MusicDb.FileFormat p1;
					if (!r.IsNull(51) && !global::System.Enum.TryParse<MusicDb.FileFormat>(r.Text(51), out p1)) throw UnknownEnumName(recordtype, "Format");
					return m;
				}
				case 40:
				{
					MusicDb.TrackOverlay m = new MusicDb.TrackOverlay();
					if (r.IsNull(0)) throw Corrupt(recordtype, "TrackId");
					m.TrackId = FromKeyTail(r.Blob(0));
					return m;
				}
				default:
					throw new global::System.ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a record type that covers every field");
			}
		}
	}
}
