/*
 * Maps the AlbumLite type onto the broker's remoting wire format. Create makes a proxy for a
 * remote object id, Populate hands incoming bytes to that proxy, Serialize writes a local
 * AlbumLite as tagged fields, and Call dispatches an incoming method id onto the local object.
 * Serialize walks the properties in a fixed tag order from 1 to 61. For each property it writes
 * the tag and then the value, skipping any property that is null, false, zero or otherwise
 * default, and it closes the record with tag 0. Every nested object goes through the
 * IRemotingContext held since construction, which is also given to every proxy this adapter
 * creates.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Base;

public class Zalsabex_Broker_Api_AlbumLite_Adapter : ITypeAdapter {
    /// <summary>
    /// Remoting context supplied at construction; it is used both to build proxies in Create and to
    /// write nested objects through PutObject in Serialize.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_AlbumLite_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new proxy for the remote object id, tied to this adapter's context; nothing here
    /// looks up an existing instance, so each call yields a distinct proxy.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_AlbumLite_Proxy(_cx, oid);
    }
    /// <summary>
    /// Casts to the proxy type that Create builds, so passing any other object throws
    /// InvalidCastException; pos is forwarded by reference so the proxy's reads advance the
    /// caller's position in r.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_AlbumLite_Proxy x = (Eldelin_Broker_Api_AlbumLite_Proxy) obj;
        x.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes x as a sequence of tag/value pairs, emitting a property only when it differs from its
    /// empty value: null for references and nullables, false for bools, zero for enums and ids.
    /// Example: an album whose only set members are Title and IsLive (true) produces tag 15, the
    /// title string, tag 52, true, and then the closing tag 0; every other member contributes no
    /// bytes.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        global::Zalsabex.Broker.Api.AlbumLite x = (global::Zalsabex.Broker.Api.AlbumLite) obj;
        if (x.Discs != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            // Nested objects are written through the context rather than inline, so their encoding
            // is whatever PutObject produces.
            _cx.PutObject(x.Discs, stream, false);
        }
        if (x.ZalsabexAlbumId != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            // The null check comes first, so WriteOptionalLong only ever receives a value that is
            // present here.
            RemotingUtils.WriteOptionalLong(x.ZalsabexAlbumId, stream);
        }
        if (x.ZalsabexReleaseId != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalLong(x.ZalsabexReleaseId, stream);
        }
        // The enum is compared through its integer value, so the member whose value is 0 is never
        // written and its absence stands for it.
        if ((int)x.ContentSource != (int)0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger((int)x.ContentSource, stream);
        }
        if (x.ShowPerformanceDate != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            // The custom value's bytes are enclosed between BeginLengthPrefix and EndLengthPrefix,
            // with the marker f returned by the first call passed to the second; the pair must
            // stay matched around exactly one WriteTo. The same pattern repeats for every
            // ProfileData and NullDate field below.
            int f = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(x.ShowPerformanceDate, stream);
            RemotingUtils.EndLengthPrefix(stream, f);
        }
        if (x.ShowVenueName != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(x.ShowVenueName, stream);
        }
        if (x.ShowVenueCity != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(x.ShowVenueCity, stream);
        }
        if (x.ShowVenueState != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(x.ShowVenueState, stream);
        }
        if (x.ShowVenueCountry != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(x.ShowVenueCountry, stream);
        }
        if (x.ShowNotes != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            // Notes are written as a count followed by each string, all inside one length prefix.
            // The count comes from ICollection<string>, so ShowNotes must implement that interface
            // or the cast throws; an empty collection still writes tag 10 and a count of 0.
            int af = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(((global::System.Collections.Generic.ICollection<string>)x.ShowNotes).Count, stream);
            // Enumerated by hand, with Dispose in finally as foreach would do, so the enumerator
            // is released even if a write throws partway.
            global::System.Collections.Generic.IEnumerator<string> enm = ((global::System.Collections.Generic.IEnumerable<string>)x.ShowNotes).GetEnumerator();
            try {
                while (enm.MoveNext()) {
                    RemotingUtils.WriteString(enm.Current, stream);
                }
            } finally {
                enm.Dispose();
            }
            RemotingUtils.EndLengthPrefix(stream, af);
        }
        // A false bool writes nothing, so on the wire a missing tag and a false value look the
        // same.
        if (x.HasShowData != default(bool)) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(x.HasShowData, stream);
        }
        if (x.HasVenueData != default(bool)) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(x.HasVenueData, stream);
        }
        if (x.IsDownloadSupported != default(bool)) {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteBoolean(x.IsDownloadSupported, stream);
        }
        if (x.IsIdentified != default(bool)) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(x.IsIdentified, stream);
        }
        if (x.Title != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteString(x.Title, stream);
        }
        if (x.LocalizedTitle != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(x.LocalizedTitle, stream, false);
        }
        if (x.FilterKey != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteString(x.FilterKey, stream);
        }
        if (x.SortKey != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteString(x.SortKey, stream);
        }
        if ((int)x.Type != (int)0) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteInteger((int)x.Type, stream);
        }
        if (x.Rating != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteOptionalInteger(x.Rating, stream);
        }
        if (x.ProfileRating != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            int ae = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.Broker.Api.ProfileData<int?>>)CustomValues.Eldelin_Broker_Api_ProfileData_nullint).WriteTo(x.ProfileRating, stream);
            RemotingUtils.EndLengthPrefix(stream, ae);
        }
        if (x.Image != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(x.Image, stream, false);
        }
        if (x.Tags != null) {
            RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(x.Tags, stream, false);
        }
        if (x.PerformedBy != null) {
            RemotingUtils.WriteFlexInt(24, stream);
            RemotingUtils.WriteString(x.PerformedBy, stream);
        }
        if (x.LocalizedPerformedBy != null) {
            RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(x.LocalizedPerformedBy, stream, false);
        }
        if (x.PerformedByFilterKey != null) {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteString(x.PerformedByFilterKey, stream);
        }
        if (x.PerformedBySortKey != null) {
            RemotingUtils.WriteFlexInt(27, stream);
            RemotingUtils.WriteString(x.PerformedBySortKey, stream);
        }
        if (x.LastFirstPerformedBySortKey != null) {
            RemotingUtils.WriteFlexInt(28, stream);
            RemotingUtils.WriteString(x.LastFirstPerformedBySortKey, stream);
        }
        if (x.LibraryAlbumId != null) {
            RemotingUtils.WriteFlexInt(29, stream);
            RemotingUtils.WriteOptionalLong(x.LibraryAlbumId, stream);
        }
        if (x.MainPerformers != null) {
            RemotingUtils.WriteFlexInt(30, stream);
            _cx.PutObject(x.MainPerformers, stream, false);
        }
        if (x.IsVariousArtists != default(bool)) {
            RemotingUtils.WriteFlexInt(31, stream);
            RemotingUtils.WriteBoolean(x.IsVariousArtists, stream);
        }
        if (x.LoudnessRange != null) {
            RemotingUtils.WriteFlexInt(32, stream);
            RemotingUtils.WriteOptionalDouble(x.LoudnessRange, stream);
        }
        if (x.Popularity != null) {
            RemotingUtils.WriteFlexInt(33, stream);
            RemotingUtils.WriteOptionalDouble(x.Popularity, stream);
        }
        if (x.Genres != null) {
            RemotingUtils.WriteFlexInt(34, stream);
            // Genres and Labels are the only members passed to PutObject with true as the last
            // argument; every other nested object here passes false.
            _cx.PutObject(x.Genres, stream, true);
        }
        if (x.GenreObjects != null) {
            RemotingUtils.WriteFlexInt(35, stream);
            _cx.PutObject(x.GenreObjects, stream, false);
        }
        if (x.Labels != null) {
            RemotingUtils.WriteFlexInt(36, stream);
            _cx.PutObject(x.Labels, stream, true);
        }
        if (x.IsPick != default(bool)) {
            RemotingUtils.WriteFlexInt(37, stream);
            RemotingUtils.WriteBoolean(x.IsPick, stream);
        }
        if (x.IsFavorite != null) {
            RemotingUtils.WriteFlexInt(38, stream);
            int ad = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(x.IsFavorite, stream);
            RemotingUtils.EndLengthPrefix(stream, ad);
        }
        if (x.IsBanned != null) {
            RemotingUtils.WriteFlexInt(39, stream);
            int ac = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(x.IsBanned, stream);
            RemotingUtils.EndLengthPrefix(stream, ac);
        }
        if (x.IsListenLater != null) {
            RemotingUtils.WriteFlexInt(40, stream);
            int ab = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(x.IsListenLater, stream);
            RemotingUtils.EndLengthPrefix(stream, ab);
        }
        if (x.OriginalReleaseDate != null) {
            RemotingUtils.WriteFlexInt(41, stream);
            int aa = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(x.OriginalReleaseDate, stream);
            RemotingUtils.EndLengthPrefix(stream, aa);
        }
        if (x.ReleaseDate != null) {
            RemotingUtils.WriteFlexInt(42, stream);
            int z = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(x.ReleaseDate, stream);
            RemotingUtils.EndLengthPrefix(stream, z);
        }
        if (x.RecordingStartDate != null) {
            RemotingUtils.WriteFlexInt(43, stream);
            int y = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(x.RecordingStartDate, stream);
            RemotingUtils.EndLengthPrefix(stream, y);
        }
        if (x.RecordingEndDate != null) {
            RemotingUtils.WriteFlexInt(44, stream);
            int n = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(x.RecordingEndDate, stream);
            RemotingUtils.EndLengthPrefix(stream, n);
        }
        if (x.ImportDate != null) {
            RemotingUtils.WriteFlexInt(45, stream);
            RemotingUtils.WriteOptionalDateTime(x.ImportDate, stream);
        }
        if (x.MaxMediaNumber != null) {
            RemotingUtils.WriteFlexInt(46, stream);
            RemotingUtils.WriteOptionalInteger(x.MaxMediaNumber, stream);
        }
        if (x.MediaCount != null) {
            RemotingUtils.WriteFlexInt(47, stream);
            RemotingUtils.WriteOptionalInteger(x.MediaCount, stream);
        }
        if (x.ContainsExplicitContent != default(bool)) {
            RemotingUtils.WriteFlexInt(48, stream);
            RemotingUtils.WriteBoolean(x.ContainsExplicitContent, stream);
        }
        if (x.IsExportSupported != default(bool)) {
            RemotingUtils.WriteFlexInt(49, stream);
            RemotingUtils.WriteBoolean(x.IsExportSupported, stream);
        }
        if (x.IsDuplicate != default(bool)) {
            RemotingUtils.WriteFlexInt(50, stream);
            RemotingUtils.WriteBoolean(x.IsDuplicate, stream);
        }
        if (x.IsHidden != default(bool)) {
            RemotingUtils.WriteFlexInt(51, stream);
            RemotingUtils.WriteBoolean(x.IsHidden, stream);
        }
        if (x.IsLive != default(bool)) {
            RemotingUtils.WriteFlexInt(52, stream);
            RemotingUtils.WriteBoolean(x.IsLive, stream);
        }
        if (x.IsCompilation != default(bool)) {
            RemotingUtils.WriteFlexInt(53, stream);
            RemotingUtils.WriteBoolean(x.IsCompilation, stream);
        }
        if (x.IsBootleg != default(bool)) {
            RemotingUtils.WriteFlexInt(54, stream);
            RemotingUtils.WriteBoolean(x.IsBootleg, stream);
        }
        if (x.PlayInfo != null) {
            RemotingUtils.WriteFlexInt(55, stream);
            int x1 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.Broker.Api.ProfileData<global::Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).WriteTo(x.PlayInfo, stream);
            RemotingUtils.EndLengthPrefix(stream, x1);
        }
        if (x.PlayInfoAggregated != null) {
            RemotingUtils.WriteFlexInt(56, stream);
            int w = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<global::Zalsabex.Broker.Api.ProfileData<global::Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).WriteTo(x.PlayInfoAggregated, stream);
            RemotingUtils.EndLengthPrefix(stream, w);
        }
        if (x.AlbumFormat != null) {
            RemotingUtils.WriteFlexInt(57, stream);
            _cx.PutObject(x.AlbumFormat, stream, false);
        }
        if (x.Version != null) {
            RemotingUtils.WriteFlexInt(58, stream);
            RemotingUtils.WriteString(x.Version, stream);
        }
        // Tags 59 to 61 come from the AlbumBase base class, read through a cast; an AlbumId of 0
        // is not written.
        if (((global::Zalsabex.Broker.Api.AlbumBase)x).AlbumId != default(long)) {
            RemotingUtils.WriteFlexInt(59, stream);
            RemotingUtils.WriteLong(((global::Zalsabex.Broker.Api.AlbumBase)x).AlbumId, stream);
        }
        if (((global::Zalsabex.Broker.Api.AlbumBase)x).Broker != null) {
            RemotingUtils.WriteFlexInt(60, stream);
            _cx.PutObject(((global::Zalsabex.Broker.Api.AlbumBase)x).Broker, stream, false);
        }
        if ((int)((global::Zalsabex.Broker.Api.AlbumBase)x).Source != (int)0) {
            RemotingUtils.WriteFlexInt(61, stream);
            RemotingUtils.WriteInteger((int)((global::Zalsabex.Broker.Api.AlbumBase)x).Source, stream);
        }
        // Tag 0 ends the record, which is why no property uses tag 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Binding and unbinding do no work for this type.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Casts obj to AlbumLite before the switch, so an object of the wrong type throws
    /// InvalidCastException even when the method id is unknown.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        global::Zalsabex.Broker.Api.AlbumLite x = (global::Zalsabex.Broker.Api.AlbumLite) obj;
        switch (methodid) {
        // Method 805 takes one Guid argument read from r at pos, which moves pos past it, and
        // calls GetIsListenLater through the ListenLaterLite view of the album.
        case 805:
            global::System.Guid guid11 = RemotingUtils.ReadGuid(r, ref pos);
            ((global::Zalsabex.Broker.Api.ListenLaterLite)x).GetIsListenLater(guid11);
            return;
        // Any other id throws the remoting MissingMethodException, with the id in its message.
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
