using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using System.IO;

/// <summary>
/// Maps OneBox_Stub objects to and from a tagged binary stream. Each field that is present is a
/// flex-int key followed by its value, and a key of 0 ends the object. Nested objects are handed to
/// the shared remoting context instead of being encoded inline.
/// </summary>
public class Zalsabex_Broker_Api_OneBox_Stub_Adapter: ITypeAdapter
{
	/// <summary>
	/// Context that reads and writes the nested objects (Album, Performer, OneBox); strings and ids
	/// go straight through RemotingUtils without it.
	/// </summary>
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_OneBox_Stub_Adapter(IRemotingContext cx) { _cx = cx; }
	
	/// <summary>
	/// Returns a new instance with every field at its default and does not use oid; the caller
	/// fills it afterwards through Populate.
	/// </summary>
	public object Create(long oid) { return new OneBox_Stub(); }

	/// <summary>
	/// Reads key/value pairs starting at pos and leaves pos just past the terminating 0, so the
	/// caller can go on reading the next item from the same buffer. Fields whose keys do not appear
	/// keep the values they already had.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		OneBox_Stub casted = (OneBox_Stub) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			// The wire key indexes the props table, and the switch tests the mapping's LocalId
			// rather than the raw key, so the sender's numbering only has to match once props has
			// translated it.
			var pm = props[key];
			switch( pm.LocalId ) {
				case 1: // Property ObjectId (System.Sooid)
					casted.ObjectId = RemotingUtils.ReadSooid(r, ref pos);
					break;
				case 2: // Property OneBoxType (String)
					casted.OneBoxType = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3: // Property Reason (String)
					casted.Reason = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4: // Property ItemType (String)
					casted.ItemType = RemotingUtils.ReadString(r, ref pos);
					break;
				case 5: // Property Album (Zalsabex.Broker.Api.AlbumLite)
					// GetObject returns object. The cast throws InvalidCastException if the nested
					// object is of another type, while a null result passes the cast and sets
					// Album to null.
					casted.Album = (Zalsabex.Broker.Api.AlbumLite) _cx.GetObject(r, ref pos);
					break;
				case 6: // Property Performer (Zalsabex.Broker.Api.PerformerLite)
					casted.Performer = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r, ref pos);
					break;
				case 7: // Property OneBox (System.Object)
					// OneBox is typed object, so whatever the context yields is stored without a
					// cast.
					casted.OneBox = _cx.GetObject(r, ref pos);
					break;
				default:
					// A mapping with no matching case is consumed by pm.Skip, which has to move
					// pos past that value; otherwise the next ReadFlexInt would start inside the
					// value's bytes.
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Writes only fields that differ from their defaults, in ascending key order. Because Create
	/// starts from defaults, an omitted field reads back as the same default. Example: with Reason
	/// null and ItemType "x", the output is key 4, the string, then 0, and key 3 never appears.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		OneBox_Stub casted = (OneBox_Stub) obj;
		// default(Sooid) counts as unset here, so an ObjectId equal to it is not sent and reads
		// back as the default on a fresh object.
		if (casted.ObjectId != default (Sooid)) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteSooid(casted.ObjectId, stream);
		}	
		if (casted.OneBoxType != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(casted.OneBoxType, stream);
		}	
		if (casted.Reason != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(casted.Reason, stream);
		}	
		if (casted.ItemType != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(casted.ItemType, stream);
		}	
		if (casted.Album != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			_cx.PutObject(casted.Album, stream, false);
		}	
		if (casted.Performer != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(casted.Performer, stream, false);
		}	
		if (casted.OneBox != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(casted.OneBox, stream, false);
		}	
		// Terminator that ends Populate's loop; without it the reader would run on into whatever
		// bytes follow this object.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// This type exposes no remote methods, so every call reports NotSupported through the
	/// callback, whatever the method id or arguments.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
} // (OneBox_Stub serializer)
/// <summary>
/// Same tagged key/value scheme as the other adapters, for DailyPicksBox. The list fields are
/// DataList objects passed whole to the context rather than written inline with a count.
/// </summary>
public class Zalsabex_Broker_Api_DailyPicksBox_Adapter: ITypeAdapter
{
	/// <summary>
	/// Context used for the DataList fields and the seed album and performer; only the string and
	/// id fields bypass it.
	/// </summary>
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_DailyPicksBox_Adapter(IRemotingContext cx) { _cx = cx; }
	
	/// <summary>
	/// Returns a new object with all fields at their defaults, ready for Populate; oid is not used.
	/// </summary>
	public object Create(long oid) { return new DailyPicksBox(); }

	/// <summary>
	/// Loops until key 0. Any field absent from the stream keeps its prior value, so populating an
	/// existing object updates only what was sent.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		DailyPicksBox casted = (DailyPicksBox) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			// props maps the incoming key to a PropertyMapping, and the LocalId of that mapping
			// picks the field below.
			var pm = props[key];
			switch( pm.LocalId ) {
				case 1: // Property ObjectId (System.Sooid)
					casted.ObjectId = RemotingUtils.ReadSooid(r, ref pos);
					break;
				case 2: // Property OneBoxType (String)
					casted.OneBoxType = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3: // Property Reason (String)
					casted.Reason = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4: // Property ItemType (String)
					casted.ItemType = RemotingUtils.ReadString(r, ref pos);
					break;
				case 5: // Property Albums (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)
					// The cast throws InvalidCastException if the context returns some other type;
					// a null result simply stores null.
					casted.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(r, ref pos);
					break;
				case 6: // Property Performers (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)
					casted.Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>) _cx.GetObject(r, ref pos);
					break;
				case 7: // Property Tracks (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)
					casted.Tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(r, ref pos);
					break;
				case 8: // Property SeedAlbum (Zalsabex.Broker.Api.AlbumLite)
					casted.SeedAlbum = (Zalsabex.Broker.Api.AlbumLite) _cx.GetObject(r, ref pos);
					break;
				case 9: // Property SeedPerformer (Zalsabex.Broker.Api.PerformerLite)
					casted.SeedPerformer = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r, ref pos);
					break;
				case 10: // Property Genres (Zalsabex.Broker.Api.DataList<String>)
					casted.Genres = (Zalsabex.Broker.Api.DataList<string>) _cx.GetObject(r, ref pos);
					break;
				case 11: // Property GeneratedForDate (String)
					// GeneratedForDate travels as an ordinary string; nothing here parses or
					// checks its format.
					casted.GeneratedForDate = RemotingUtils.ReadString(r, ref pos);
					break;
				case 12: // Property DisplayAlbums (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)
					casted.DisplayAlbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(r, ref pos);
					break;
				case 13: // Property DisplayArtists (Zalsabex.Broker.Api.DataList<String>)
					casted.DisplayArtists = (Zalsabex.Broker.Api.DataList<string>) _cx.GetObject(r, ref pos);
					break;
				default:
					// Keys whose LocalId has no case are skipped by the mapping so that the
					// following keys stay aligned.
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Null references and a default ObjectId are left out of the stream. Example: a box with only
	/// Tracks and GeneratedForDate set writes key 7, the list object, key 11, the string, then 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		DailyPicksBox casted = (DailyPicksBox) obj;
		if (casted.ObjectId != default (Sooid)) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteSooid(casted.ObjectId, stream);
		}	
		if (casted.OneBoxType != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(casted.OneBoxType, stream);
		}	
		if (casted.Reason != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(casted.Reason, stream);
		}	
		if (casted.ItemType != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(casted.ItemType, stream);
		}	
		if (casted.Albums != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			// Each DataList goes to the context as one object, so its element encoding is the
			// context's job, not this adapter's.
			_cx.PutObject(casted.Albums, stream, false);
		}	
		if (casted.Performers != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(casted.Performers, stream, false);
		}	
		if (casted.Tracks != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(casted.Tracks, stream, false);
		}	
		if (casted.SeedAlbum != null) {
			RemotingUtils.WriteFlexInt(8, stream);
			_cx.PutObject(casted.SeedAlbum, stream, false);
		}	
		if (casted.SeedPerformer != null) {
			RemotingUtils.WriteFlexInt(9, stream);
			_cx.PutObject(casted.SeedPerformer, stream, false);
		}	
		if (casted.Genres != null) {
			RemotingUtils.WriteFlexInt(10, stream);
			_cx.PutObject(casted.Genres, stream, false);
		}	
		if (casted.GeneratedForDate != null) {
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteString(casted.GeneratedForDate, stream);
		}	
		if (casted.DisplayAlbums != null) {
			RemotingUtils.WriteFlexInt(12, stream);
			_cx.PutObject(casted.DisplayAlbums, stream, false);
		}	
		if (casted.DisplayArtists != null) {
			RemotingUtils.WriteFlexInt(13, stream);
			_cx.PutObject(casted.DisplayArtists, stream, false);
		}	
		// Closing 0 key; Populate stops on it, and the caller depends on pos ending right after
		// it.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		// No callable methods, so every request is answered with NotSupported.
		cb_result(Status.NotSupported);
	}
} // (DailyPicksBox serializer)
/// <summary>
/// Serializes DailyPicksParameters: one optional string and three flags, with the same key/value
/// layout and 0 terminator.
/// </summary>
public class Zalsabex_Broker_Api_DailyPicksParameters_Adapter: ITypeAdapter
{
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_DailyPicksParameters_Adapter(IRemotingContext cx) { _cx = cx; }
	
	/// <summary>
	/// Every flag starts false and LocalTime starts null, which matches what an omitted key means
	/// on the wire.
	/// </summary>
	public object Create(long oid) { return new DailyPicksParameters(); }

	/// <summary>
	/// Reads keys until 0, and any flag whose key does not appear stays false on a new object.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		DailyPicksParameters casted = (DailyPicksParameters) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			var pm = props[key];
			// LocalId comes from the props mapping, not directly from the key byte.
			switch( pm.LocalId ) {
				case 1: // Property LocalTime (String)
					casted.LocalTime = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2: // Property OverrideCache (Boolean)
					// ReadBoolean advances pos past the encoded flag so the next key is read from
					// the right place.
					casted.OverrideCache = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 3: // Property RecentlyAddedOnly (Boolean)
					casted.RecentlyAddedOnly = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 4: // Property NewReleasesOnly (Boolean)
					casted.NewReleasesOnly = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				default:
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Only true flags are written, because false is the default a reader already has. Example:
	/// OverrideCache true with the other two false writes key 2, true, then 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		DailyPicksParameters casted = (DailyPicksParameters) obj;
		// LocalTime is sent only when non-null; an empty string is still written, since only null
		// is checked.
		if (casted.LocalTime != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(casted.LocalTime, stream);
		}	
		if (casted.OverrideCache != false) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(casted.OverrideCache, stream);
		}	
		if (casted.RecentlyAddedOnly != false) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(casted.RecentlyAddedOnly, stream);
		}	
		if (casted.NewReleasesOnly != false) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(casted.NewReleasesOnly, stream);
		}	
		// Terminator key 0 closes the object for Populate.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
} // (DailyPicksParameters serializer)
/// <summary>
/// Serializes DropPlaybackEndedRequest, which holds a track id string and a 64-bit second count,
/// using the keyed layout with a 0 end marker.
/// </summary>
public class Zalsabex_Broker_Api_DropPlaybackEndedRequest_Adapter: ITypeAdapter
{
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_DropPlaybackEndedRequest_Adapter(IRemotingContext cx) { _cx = cx; }
	
	public object Create(long oid) { return new DropPlaybackEndedRequest(); }

	/// <summary>
	/// Reads keys until 0; unmatched LocalIds are passed to the mapping's Skip.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		DropPlaybackEndedRequest casted = (DropPlaybackEndedRequest) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			var pm = props[key];
			switch( pm.LocalId ) {
				case 1: // Property ZalsabexTrackId (String)
					casted.ZalsabexTrackId = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2: // Property AccountingSeconds (Int64)
					// ReadLong pairs with WriteLong in Serialize, so the count keeps its full
					// 64-bit range.
					casted.AccountingSeconds = RemotingUtils.ReadLong(r, ref pos);
					break;
				default:
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// A null track id and a zero second count are omitted, and both read back as those same
	/// defaults on a fresh object.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		DropPlaybackEndedRequest casted = (DropPlaybackEndedRequest) obj;
		if (casted.ZalsabexTrackId != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(casted.ZalsabexTrackId, stream);
		}	
		// 0l is a long literal; a count of exactly 0 writes nothing. A count of 90 writes key 2
		// and then 90.
		if (casted.AccountingSeconds != 0l) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteLong(casted.AccountingSeconds, stream);
		}	
		// End-of-object key that Populate's loop stops on.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
} // (DropPlaybackEndedRequest serializer)
/// <summary>
/// Serializes DropPlaybackStartedRequest: three strings and a flag, using the same tagged layout.
/// </summary>
public class Zalsabex_Broker_Api_DropPlaybackStartedRequest_Adapter: ITypeAdapter
{
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_DropPlaybackStartedRequest_Adapter(IRemotingContext cx) { _cx = cx; }
	
	public object Create(long oid) { return new DropPlaybackStartedRequest(); }

	/// <summary>
	/// Loops over key/value pairs until key 0, and fields not sent keep their current values.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		DropPlaybackStartedRequest casted = (DropPlaybackStartedRequest) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			var pm = props[key];
			switch( pm.LocalId ) {
				case 1: // Property Collection (String)
					casted.Collection = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2: // Property MediaTrackId (String)
					casted.MediaTrackId = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3: // Property ZalsabexTrackId (String)
					casted.ZalsabexTrackId = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4: // Property CollectionStated (Boolean)
					// CollectionStated is a boolean read separately from Collection; nothing here
					// ties the two together.
					casted.CollectionStated = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				default:
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Null strings and a false CollectionStated are left out. Example: Collection "x" with
	/// CollectionStated true writes key 1, "x", key 4, true, then 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		DropPlaybackStartedRequest casted = (DropPlaybackStartedRequest) obj;
		if (casted.Collection != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(casted.Collection, stream);
		}	
		if (casted.MediaTrackId != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(casted.MediaTrackId, stream);
		}	
		if (casted.ZalsabexTrackId != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(casted.ZalsabexTrackId, stream);
		}	
		if (casted.CollectionStated != false) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(casted.CollectionStated, stream);
		}	
		// Closing 0 key.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
} // (DropPlaybackStartedRequest serializer)
/// <summary>
/// Serializes ArtistDrops. Its Essentials list is encoded inline as a length prefix, an element
/// count and then each element through the context, unlike the DataList fields, which go to the
/// context as single objects.
/// </summary>
public class Zalsabex_Broker_Api_ArtistDrops_Adapter: ITypeAdapter
{
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_ArtistDrops_Adapter(IRemotingContext cx) { _cx = cx; }
	
	public object Create(long oid) { return new ArtistDrops(); }

	/// <summary>
	/// Reads keys until 0; the list case builds a new List each time key 1 appears, replacing any
	/// earlier value.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		ArtistDrops casted = (ArtistDrops) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			var pm = props[key];
			switch( pm.LocalId ) {
				case 1: // Property Essentials (System.Collections.Generic.IList<Zalsabex.Broker.Api.DropEssential>)
				{
					// Reads the size field that Serialize's length prefix supplies, which moves
					// pos onto the element count.
					var __size = RemotingUtils.ReadInteger(r, ref pos);
					var __count = RemotingUtils.ReadInteger(r, ref pos);
					// The capacity is clamped to the bytes left, so a huge count cannot force a
					// large allocation before any element is read. A negative count gives capacity
					// 0, the loop below never runs and the list stays empty. Example: a count of
					// 5000 with 120 bytes left gives capacity 120, and the list still grows if
					// more elements follow.
					casted.Essentials = new System.Collections.Generic.List<Zalsabex.Broker.Api.DropEssential>(Math.Max(0, Math.Min(__count, r.Length - pos)));
					for (int __i = 0; __i < __count; ++__i) {
						Zalsabex.Broker.Api.DropEssential __item;
						// Each element is a full nested object read through the context, and the
						// cast throws InvalidCastException if it is another type.
						__item = (Zalsabex.Broker.Api.DropEssential) _cx.GetObject(r, ref pos);
						casted.Essentials.Add(__item);
					}
					break;
				}
				case 2: // Property ForYou (Zalsabex.Broker.Api.DropsForYou)
					// ForYou is one nested object, decoded by whatever DropsForYou handling the
					// context uses.
					casted.ForYou = (Zalsabex.Broker.Api.DropsForYou) _cx.GetObject(r, ref pos);
					break;
				case 3: // Property EssentialsFailed (Boolean)
					casted.EssentialsFailed = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 4: // Property UrlsExpire (System.Nullable<System.DateTime>)
					// ReadOptionalDateTime pairs with WriteOptionalDateTime, so a missing expiry
					// stays null.
					casted.UrlsExpire = RemotingUtils.ReadOptionalDateTime(r, ref pos);
					break;
				default:
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Fields are written only when set: a non-null list, a non-null ForYou, a true flag and an
	/// expiry that has a value.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		ArtistDrops casted = (ArtistDrops) obj;
		if (casted.Essentials != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			// The returned position is passed back to EndLengthPrefix once the count and all the
			// items are written; Populate reads this prefix as the first integer of the field. An
			// empty list still writes the prefix and a count of 0.
			var __lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(casted.Essentials.Count, stream);
			foreach (var __item in casted.Essentials) {
				// Elements are written in list order, and Populate adds them back in that same
				// order.
				_cx.PutObject(__item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, __lenpos);
		}
		if (casted.ForYou != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject(casted.ForYou, stream, false);
		}	
		if (casted.EssentialsFailed != false) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(casted.EssentialsFailed, stream);
		}	
		// Only an expiry with a value is sent; null is omitted and reads back as null.
		if (casted.UrlsExpire.HasValue) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteOptionalDateTime(casted.UrlsExpire, stream);
		}	
		// Terminator key after all the fields.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
} // (ArtistDrops serializer)
/// <summary>
/// Serializes DropsForYou: counts, labels, a headline and an inline list of gap tracks with a
/// length prefix and element count.
/// </summary>
public class Zalsabex_Broker_Api_DropsForYou_Adapter: ITypeAdapter
{
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_DropsForYou_Adapter(IRemotingContext cx) { _cx = cx; }
	
	public object Create(long oid) { return new DropsForYou(); }

	/// <summary>
	/// Reads keys until 0, and fields that are not present keep their values.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		DropsForYou casted = (DropsForYou) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			var pm = props[key];
			switch( pm.LocalId ) {
				case 1: // Property Count (System.Int32)
					// Count is its own field and is not derived from Tracks; nothing here keeps it
					// equal to Tracks.Count.
					casted.Count = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 2: // Property ClumpKind (String)
					casted.ClumpKind = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3: // Property ClumpLabel (String)
					casted.ClumpLabel = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4: // Property ClumpCount (System.Int32)
					casted.ClumpCount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 5: // Property Headline (String)
					casted.Headline = RemotingUtils.ReadString(r, ref pos);
					break;
				case 6: // Property Tracks (System.Collections.Generic.IList<Zalsabex.Broker.Api.DropGapTrack>)
				{
					// Reading the size field moves pos onto the element count that follows it.
					var __size = RemotingUtils.ReadInteger(r, ref pos);
					var __count = RemotingUtils.ReadInteger(r, ref pos);
					// Capacity is bounded by the remaining bytes and floored at 0; for example a
					// count of -1 gives capacity 0, and the loop then adds nothing.
					casted.Tracks = new System.Collections.Generic.List<Zalsabex.Broker.Api.DropGapTrack>(Math.Max(0, Math.Min(__count, r.Length - pos)));
					for (int __i = 0; __i < __count; ++__i) {
						Zalsabex.Broker.Api.DropGapTrack __item;
						// Each track is a nested object from the context, cast to DropGapTrack.
						__item = (Zalsabex.Broker.Api.DropGapTrack) _cx.GetObject(r, ref pos);
						casted.Tracks.Add(__item);
					}
					break;
				}
				default:
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Zero integers and null references are omitted. Example: Count 0, ClumpCount 3 and Headline
	/// "h" write key 4, 3, key 5, "h", then 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		DropsForYou casted = (DropsForYou) obj;
		if (casted.Count != 0) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteInteger(casted.Count, stream);
		}	
		if (casted.ClumpKind != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(casted.ClumpKind, stream);
		}	
		if (casted.ClumpLabel != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(casted.ClumpLabel, stream);
		}	
		if (casted.ClumpCount != 0) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteInteger(casted.ClumpCount, stream);
		}	
		if (casted.Headline != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(casted.Headline, stream);
		}	
		if (casted.Tracks != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			// The prefix position is held until EndLengthPrefix closes the field after the count
			// and the items.
			var __lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(casted.Tracks.Count, stream);
			foreach (var __item in casted.Tracks) {
				_cx.PutObject(__item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, __lenpos);
		}
		// End-of-object marker.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
} // (DropsForYou serializer)
/// <summary>
/// Serializes DropGapTrack: five strings and an optional year, using the keyed layout with a 0
/// terminator.
/// </summary>
public class Zalsabex_Broker_Api_DropGapTrack_Adapter: ITypeAdapter
{
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_DropGapTrack_Adapter(IRemotingContext cx) { _cx = cx; }
	
	public object Create(long oid) { return new DropGapTrack(); }

	/// <summary>
	/// Loops over the key/value pairs; a key with no matching LocalId is skipped by its mapping.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		DropGapTrack casted = (DropGapTrack) obj;
		while( true ) {
			var key = RemotingUtils.ReadFlexInt(r, ref pos);
			if( key == 0 ) break;
			var pm = props[key];
			switch( pm.LocalId ) {
				case 1: // Property ZalsabexTrackId (System.String)
					casted.ZalsabexTrackId = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2: // Property Title (System.String)
					casted.Title = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3: // Property AlbumTitle (System.String)
					casted.AlbumTitle = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4: // Property ImageUrl (System.String)
					casted.ImageUrl = RemotingUtils.ReadString(r, ref pos);
					break;
				case 5: // Property Year (System.Nullable<System.Int32>)
					// ReadOptionalInteger yields a nullable, so an absent year stays null rather
					// than 0.
					casted.Year = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 6: // Property MediaTrackId (System.String)
					casted.MediaTrackId = RemotingUtils.ReadString(r, ref pos);
					break;
				default:
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Null strings and a year without a value are left out. The year is checked with HasValue
	/// rather than against zero, so a Year of 0 is still written as key 5 followed by 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		DropGapTrack casted = (DropGapTrack) obj;
		if (casted.ZalsabexTrackId != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(casted.ZalsabexTrackId, stream);
		}	
		if (casted.Title != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(casted.Title, stream);
		}	
		if (casted.AlbumTitle != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(casted.AlbumTitle, stream);
		}	
		if (casted.ImageUrl != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(casted.ImageUrl, stream);
		}	
		if (casted.Year.HasValue) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteOptionalInteger(casted.Year, stream);
		}	
		if (casted.MediaTrackId != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(casted.MediaTrackId, stream);
		}	
		// Closing 0 key that Populate stops on.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		// No remote methods on this type, so every call returns NotSupported.
		cb_result(Status.NotSupported);
	}
} // (DropGapTrack serializer)
