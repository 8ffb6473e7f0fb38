/*
 * Adapts two broker API types, AlbumLite and HistoryPlay, to the remoting layer. Each adapter
 * makes a proxy for a remote object id, hands incoming property bytes to that proxy, and writes a
 * local instance to a stream as a run of tagged fields. Serialize writes a flex-int tag and then
 * the value for each field that differs from its default, skips the rest, and ends with tag 0, so
 * a reader must treat a missing tag as the default value. Nested objects go through the shared
 * remoting context's PutObject, and custom value types are wrapped in a length prefix. Call maps
 * remote method ids to calls on the local instance: AlbumLite handles one id, and HistoryPlay
 * handles none.
 */
#pragma warning disable

using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Remoting adapter for AlbumLite. Create and Populate work on the proxy type, while Serialize and
/// Call work on a local AlbumLite instance.
/// </summary>
public class Eldelin_Broker_Api_AlbumLite_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	/// <summary>
	/// Shared remoting context. Create passes it to each new proxy, and Serialize uses it to write
	/// nested objects.
	/// </summary>
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_AlbumLite_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	/// <summary>
	/// Builds a proxy for the remote object with id oid. The proxy keeps the context so it can
	/// reach the remote side later.
	/// </summary>
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_AlbumLite_Proxy(_cx, oid);
	}

	/// <summary>
	/// Passes property decoding to the proxy, which moves pos past what it reads. obj must be an
	/// AlbumLite proxy, or the cast throws InvalidCastException.
	/// </summary>
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_AlbumLite_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Tags 1 to 57 carry AlbumLite's own fields and tags 58 to 60 carry the AlbumBase fields. For
	/// example, an item with only Title and IsPick set writes tag 14, the string, tag 36, true,
	/// then 0. An item with every field at its default writes only the 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var item = (Zalsabex.Broker.Api.AlbumLite)obj;

		// Nullable fields are written only when HasValue is true, so a null and an absent tag mean
		// the same thing to the reader.
		if (item.ZalsabexAlbumId.HasValue) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteOptionalLong(item.ZalsabexAlbumId, stream);
		}

		if (item.ZalsabexReleaseId.HasValue) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteOptionalLong(item.ZalsabexReleaseId, stream);
		}

		// Enums are written as their int value, and zero is left out like any other default.
		if (item.ContentSource != 0) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteInteger((int)item.ContentSource, stream);
		}

		if (item.ShowPerformanceDate != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			// BeginLengthPrefix returns the position of a length slot, and EndLengthPrefix fills
			// that slot once the custom value has been written. This puts the custom value's byte
			// count in front of its bytes.
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(item.ShowPerformanceDate, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.ShowVenueName != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(item.ShowVenueName, stream);
		}

		if (item.ShowVenueCity != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(item.ShowVenueCity, stream);
		}

		if (item.ShowVenueState != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString(item.ShowVenueState, stream);
		}

		if (item.ShowVenueCountry != null) {
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteString(item.ShowVenueCountry, stream);
		}

		if (item.ShowNotes != null) {
			RemotingUtils.WriteFlexInt(9, stream);
			// The whole list goes inside one length prefix: first the count, then each string. Two
			// notes give tag 9, the prefix, count 2, and the two strings. An empty but non-null
			// list still writes tag 9 with count 0.
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(item.ShowNotes.Count, stream);
			foreach (var it in item.ShowNotes)
				RemotingUtils.WriteString(it, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		// Boolean fields are written only when they are true, so WriteBoolean here always writes
		// true and a missing tag means false.
		if (item.HasShowData) {
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteBoolean(item.HasShowData, stream);
		}

		if (item.HasVenueData) {
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteBoolean(item.HasVenueData, stream);
		}

		if (item.IsDownloadSupported) {
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteBoolean(item.IsDownloadSupported, stream);
		}

		if (item.IsIdentified) {
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteBoolean(item.IsIdentified, stream);
		}

		if (item.Title != null) {
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteString(item.Title, stream);
		}

		// Object-valued fields are passed to the context's PutObject instead of being written
		// inline.
		if (item.LocalizedTitle != null) {
			RemotingUtils.WriteFlexInt(15, stream);
			_cx.PutObject(item.LocalizedTitle, stream, false);
		}

		if (item.FilterKey != null) {
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteString(item.FilterKey, stream);
		}

		if (item.SortKey != null) {
			RemotingUtils.WriteFlexInt(17, stream);
			RemotingUtils.WriteString(item.SortKey, stream);
		}

		if (item.Type != 0) {
			RemotingUtils.WriteFlexInt(18, stream);
			RemotingUtils.WriteInteger((int)item.Type, stream);
		}

		if (item.Rating.HasValue) {
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteOptionalInteger(item.Rating, stream);
		}

		if (item.ProfileRating != null) {
			RemotingUtils.WriteFlexInt(20, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_ProfileData_nullint.WriteTo(item.ProfileRating, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.Image != null) {
			RemotingUtils.WriteFlexInt(21, stream);
			_cx.PutObject(item.Image, stream, false);
		}

		if (item.Tags != null) {
			RemotingUtils.WriteFlexInt(22, stream);
			_cx.PutObject(item.Tags, stream, false);
		}

		if (item.PerformedBy != null) {
			RemotingUtils.WriteFlexInt(23, stream);
			RemotingUtils.WriteString(item.PerformedBy, stream);
		}

		if (item.LocalizedPerformedBy != null) {
			RemotingUtils.WriteFlexInt(24, stream);
			_cx.PutObject(item.LocalizedPerformedBy, stream, false);
		}

		if (item.PerformedByFilterKey != null) {
			RemotingUtils.WriteFlexInt(25, stream);
			RemotingUtils.WriteString(item.PerformedByFilterKey, stream);
		}

		if (item.PerformedBySortKey != null) {
			RemotingUtils.WriteFlexInt(26, stream);
			RemotingUtils.WriteString(item.PerformedBySortKey, stream);
		}

		if (item.LastFirstPerformedBySortKey != null) {
			RemotingUtils.WriteFlexInt(27, stream);
			RemotingUtils.WriteString(item.LastFirstPerformedBySortKey, stream);
		}

		if (item.LibraryAlbumId.HasValue) {
			RemotingUtils.WriteFlexInt(28, stream);
			RemotingUtils.WriteOptionalLong(item.LibraryAlbumId, stream);
		}

		if (item.MainPerformers != null) {
			RemotingUtils.WriteFlexInt(29, stream);
			_cx.PutObject(item.MainPerformers, stream, false);
		}

		if (item.IsVariousArtists) {
			RemotingUtils.WriteFlexInt(30, stream);
			RemotingUtils.WriteBoolean(item.IsVariousArtists, stream);
		}

		if (item.LoudnessRange.HasValue) {
			RemotingUtils.WriteFlexInt(31, stream);
			RemotingUtils.WriteOptionalDouble(item.LoudnessRange, stream);
		}

		if (item.Popularity.HasValue) {
			RemotingUtils.WriteFlexInt(32, stream);
			RemotingUtils.WriteOptionalDouble(item.Popularity, stream);
		}

		if (item.Genres != null) {
			RemotingUtils.WriteFlexInt(33, stream);
			// Genres, and Labels at tag 35, pass true as PutObject's third argument, while every
			// other nested object in this method passes false.
			_cx.PutObject(item.Genres, stream, true);
		}

		if (item.GenreObjects != null) {
			RemotingUtils.WriteFlexInt(34, stream);
			_cx.PutObject(item.GenreObjects, stream, false);
		}

		if (item.Labels != null) {
			RemotingUtils.WriteFlexInt(35, stream);
			_cx.PutObject(item.Labels, stream, true);
		}

		if (item.IsPick) {
			RemotingUtils.WriteFlexInt(36, stream);
			RemotingUtils.WriteBoolean(item.IsPick, stream);
		}

		if (item.IsFavorite != null) {
			RemotingUtils.WriteFlexInt(37, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(item.IsFavorite, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.IsBanned != null) {
			RemotingUtils.WriteFlexInt(38, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(item.IsBanned, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.IsListenLater != null) {
			RemotingUtils.WriteFlexInt(39, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(item.IsListenLater, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.OriginalReleaseDate != null) {
			RemotingUtils.WriteFlexInt(40, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(item.OriginalReleaseDate, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.ReleaseDate != null) {
			RemotingUtils.WriteFlexInt(41, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(item.ReleaseDate, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.RecordingStartDate != null) {
			RemotingUtils.WriteFlexInt(42, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(item.RecordingStartDate, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.RecordingEndDate != null) {
			RemotingUtils.WriteFlexInt(43, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(item.RecordingEndDate, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.ImportDate.HasValue) {
			RemotingUtils.WriteFlexInt(44, stream);
			RemotingUtils.WriteOptionalDateTime(item.ImportDate, stream);
		}

		if (item.MaxMediaNumber.HasValue) {
			RemotingUtils.WriteFlexInt(45, stream);
			RemotingUtils.WriteOptionalInteger(item.MaxMediaNumber, stream);
		}

		if (item.MediaCount.HasValue) {
			RemotingUtils.WriteFlexInt(46, stream);
			RemotingUtils.WriteOptionalInteger(item.MediaCount, stream);
		}

		if (item.ContainsExplicitContent) {
			RemotingUtils.WriteFlexInt(47, stream);
			RemotingUtils.WriteBoolean(item.ContainsExplicitContent, stream);
		}

		if (item.IsExportSupported) {
			RemotingUtils.WriteFlexInt(48, stream);
			RemotingUtils.WriteBoolean(item.IsExportSupported, stream);
		}

		if (item.IsDuplicate) {
			RemotingUtils.WriteFlexInt(49, stream);
			RemotingUtils.WriteBoolean(item.IsDuplicate, stream);
		}

		if (item.IsHidden) {
			RemotingUtils.WriteFlexInt(50, stream);
			RemotingUtils.WriteBoolean(item.IsHidden, stream);
		}

		if (item.IsLive) {
			RemotingUtils.WriteFlexInt(51, stream);
			RemotingUtils.WriteBoolean(item.IsLive, stream);
		}

		if (item.IsCompilation) {
			RemotingUtils.WriteFlexInt(52, stream);
			RemotingUtils.WriteBoolean(item.IsCompilation, stream);
		}

		if (item.IsBootleg) {
			RemotingUtils.WriteFlexInt(53, stream);
			RemotingUtils.WriteBoolean(item.IsBootleg, stream);
		}

		if (item.PlayInfo != null) {
			RemotingUtils.WriteFlexInt(54, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue.WriteTo(item.PlayInfo, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.PlayInfoAggregated != null) {
			RemotingUtils.WriteFlexInt(55, stream);
			var pos = RemotingUtils.BeginLengthPrefix(stream);
			CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue.WriteTo(item.PlayInfoAggregated, stream);
			RemotingUtils.EndLengthPrefix(stream, pos);
		}

		if (item.AlbumFormat != null) {
			RemotingUtils.WriteFlexInt(56, stream);
			_cx.PutObject(item.AlbumFormat, stream, false);
		}

		if (item.Version != null) {
			RemotingUtils.WriteFlexInt(57, stream);
			RemotingUtils.WriteString(item.Version, stream);
		}

		// The last three fields are read through the AlbumBase view of the same instance and use
		// the tags that follow AlbumLite's own.
		var album = (Zalsabex.Broker.Api.AlbumBase)item;

		if (album.AlbumId != 0) {
			RemotingUtils.WriteFlexInt(58, stream);
			RemotingUtils.WriteLong(album.AlbumId, stream);
		}

		if (album.Broker != null) {
			RemotingUtils.WriteFlexInt(59, stream);
			_cx.PutObject(album.Broker, stream, false);
		}

		if (album.Source != 0) {
			RemotingUtils.WriteFlexInt(60, stream);
			RemotingUtils.WriteInteger((int)album.Source, stream);
		}

		// Tag 0 ends the field list. It is written even when no field was written, and any field
		// tag must be nonzero so it cannot be mistaken for the end.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// Binding needs no work for this type, so Bind and Unbind are both empty.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// Runs a remote method on the local instance, choosing it by methodid and reading its
	/// arguments from r starting at pos.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		var item = (Zalsabex.Broker.Api.AlbumLite)obj;
		switch (methodid) {
				// Reads a Guid argument, which moves pos past it, then calls GetIsListenLater on
				// the item through its ListenLaterLite view. The return value is not passed to
				// cb_result.
				case 777: {
				var id = RemotingUtils.ReadGuid(r, ref pos);
				((Zalsabex.Broker.Api.ListenLaterLite)item).GetIsListenLater(id);
				return;
				}
			}

		// Every method id other than 777 ends up here, and the message includes the id.
		throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}
}

/// <summary>
/// Remoting adapter for HistoryPlay. It follows the same Create, Populate and Serialize pattern as
/// the AlbumLite adapter.
/// </summary>
public class Eldelin_Broker_Api_HistoryPlay_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_HistoryPlay_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }

	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_HistoryPlay_Proxy(_cx, oid);
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_HistoryPlay_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Tags 1 to 5 carry HistoryPlay's own fields and tags 6 to 9 carry the HistoryPlayBase fields.
	/// For example, a play with Track set and SecondsPlayed of 30 writes tag 1, the object, tag 2,
	/// 30, then 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var item = (Zalsabex.Broker.Api.HistoryPlay)obj;

		if (item.Track != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(item.Track, stream, false);
		}

		if (item.SecondsPlayed != 0) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteInteger(item.SecondsPlayed, stream);
		}

		// DateTime.MinValue counts as unset, so a play with that time is sent with no tag 3.
		if (item.Time != DateTime.MinValue) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteDateTime(item.Time, stream);
		}

		if (item.IsFromSwim) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(item.IsFromSwim, stream);
		}

		if (item.IsFromMix) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean(item.IsFromMix, stream);
		}

		// The base fields follow, read through the HistoryPlayBase view. A default Guid for
		// BrokerId and a zero HistoryPlayId are left out.
		var play = (Zalsabex.Broker.Api.HistoryPlayBase)item;

		if (play.BrokerId != default(System.Guid)) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteGuid(play.BrokerId, stream);
		}

		if (play.HistoryPlayId != 0) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteLong(play.HistoryPlayId, stream);
		}

		if (play.Broker != null) {
			RemotingUtils.WriteFlexInt(8, stream);
			_cx.PutObject(play.Broker, stream, false);
		}

		if (play.TrackBase != null) {
			RemotingUtils.WriteFlexInt(9, stream);
			_cx.PutObject(play.TrackBase, stream, false);
		}

		// Closing tag 0 ends the field list, the same way as in the AlbumLite adapter.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// No method ids are handled for HistoryPlay, so every call throws MissingMethodException after
	/// casting obj.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		var item = (Zalsabex.Broker.Api.HistoryPlay)obj;

		throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}
}
