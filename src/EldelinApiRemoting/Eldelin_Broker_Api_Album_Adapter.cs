/*
 * Bridges an album object and a remoting channel. It creates proxies for remote object ids and
 * hands incoming property bytes to those proxies. It writes an album's properties to a stream as
 * numbered fields, forwards the album's Deleted event to the remote side, and dispatches numbered
 * method calls to a live album. Serialize writes each property that is set as a flex-int tag
 * followed by its value and ends with tag 0. Bind must run before Deleted notifications are sent,
 * and Unbind detaches the same handler. Call reads arguments from a byte buffer in a fixed order
 * and returns results as serialized bytes through a callback.
 */
using System;
using System.IO;
using System.Security;

using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using AlbumLite = Zalsabex.Broker.Api.AlbumLite;
using AlbumBase = Zalsabex.Broker.Api.AlbumBase;
using Eldelin.Broker.Api;

/// <summary>
/// The adapter keeps no per-object state, only the shared context, so one instance can serve every
/// album that passes through it.
/// </summary>
public class Eldelin_Broker_Api_Album_Adapter : ITypeAdapter {
    /// <summary>
    /// Remoting context shared by all members: it writes nested objects (PutObject), reads them
    /// back (GetObject) and sends event notifications (NotifyEvent).
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Album_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// Builds a proxy bound to this adapter's context for the given remote object id. Nothing is
    /// fetched here; the proxy's properties are filled later through Populate.
    /// </summary>
    public Object Create(Int64 oid) {
        return new Eldelin_Broker_Api_Album_Proxy(_cx, oid);
    }

    /// <summary>
    /// The cast means obj must be an Eldelin_Broker_Api_Album_Proxy, such as one returned by
    /// Create, or an InvalidCastException is thrown. Because pos is passed by ref, the caller's
    /// read position moves past whatever the proxy consumes.
    /// </summary>
    public void Populate(PropertyMapping[] props, Object obj, Boolean initial, byte[] r, ref int pos) {
        ((Eldelin_Broker_Api_Album_Proxy)obj).Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Field tags run from 1 to 92 in a fixed order, and each tag number pairs with one property
    /// and one encoding. Renumbering a tag or changing its encoding changes the bytes this method
    /// produces.
    /// </summary>
    public void Serialize(Object obj, Stream stream) {
        // Any object that is not an Album throws InvalidCastException here, before anything is
        // written to the stream.
        var o = (Album)obj;

        #pragma warning disable 0162
        // Reference-valued properties are written only when non-null, so a null property leaves no
        // tag at all in the output.
        if (o.Images != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            // Nested objects are encoded by the context rather than here. The last argument is
            // false for every nested object except Genres and Labels.
            _cx.PutObject(o.Images, stream, false);
        }
        if (o.Credits != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Credits, stream, false);
        }
        // Booleans are written only when true, so a false value and an absent field produce the
        // same bytes. The value written after the tag is therefore always true.
        if ((Boolean)o.IsLoading) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(o.IsLoading, stream);
        }
        if ((Boolean)o.IsIdentificationInProgress) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(o.IsIdentificationInProgress, stream);
        }
        if (o.Country != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.Country, stream);
        }
        if (o.ProductCode != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(o.ProductCode, stream);
        }
        if (o.CatalogNumber != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(o.CatalogNumber, stream);
        }
        if ((Boolean)o.IsAvailable) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(o.IsAvailable, stream);
        }
        // Nullable ids are written only when they hold a value, using the optional-long encoding
        // rather than a plain long.
        if (o.TidalAlbumId != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteOptionalLong(o.TidalAlbumId, stream);
        }
        if (o.QobuzAlbumId != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteOptionalLong(o.QobuzAlbumId, stream);
        }
        if (o.KKBoxAlbumId != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteOptionalLong(o.KKBoxAlbumId, stream);
        }
        if (o.IsMissingTracks != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteOptionalBoolean(o.IsMissingTracks, stream);
        }
        if (o.Tracks != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(o.Tracks, stream, false);
        }
        if (o.Review != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(o.Review, stream, false);
        }
        if (o.SourceAlbumIds != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(o.SourceAlbumIds, stream, false);
        }
        if (o.ExternalAlbumId != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteOptionalSooid(o.ExternalAlbumId, stream);
        }
        if (o.LocalGenres != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(o.LocalGenres, stream, false);
        }
        if (o.MetadataGenres != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(o.MetadataGenres, stream, false);
        }
        if (o.EditGenres != null) {
            RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(o.EditGenres, stream, false);
        }
        if (o.SeeAlso != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(o.SeeAlso, stream, false);
        }
        if (o.SimilarAlbums != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(o.SimilarAlbums, stream, false);
        }
        if (o.WasInfluencedBy != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(o.WasInfluencedBy, stream, false);
        }
        if (o.SoundsSimilar != null) {
            RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(o.SoundsSimilar, stream, false);
        }
        if (o.WasInspiredBy != null) {
            RemotingUtils.WriteFlexInt(24, stream);
            _cx.PutObject(o.WasInspiredBy, stream, false);
        }
        if (o.IsSequelTo != null) {
            RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(o.IsSequelTo, stream, false);
        }
        if (o.IsParodyOf != null) {
            RemotingUtils.WriteFlexInt(26, stream);
            _cx.PutObject(o.IsParodyOf, stream, false);
        }
        if ((Boolean)o.AlternateVersionsReady) {
            RemotingUtils.WriteFlexInt(27, stream);
            RemotingUtils.WriteBoolean(o.AlternateVersionsReady, stream);
        }
        if (o.AlternateVersions != null) {
            RemotingUtils.WriteFlexInt(28, stream);
            _cx.PutObject(o.AlternateVersions, stream, false);
        }
        if (o.AlternateAlbumVersions != null) {
            RemotingUtils.WriteFlexInt(29, stream);
            _cx.PutObject(o.AlternateAlbumVersions, stream, false);
        }
        if (o.PersistentAlbumId != null) {
            RemotingUtils.WriteFlexInt(30, stream);
            _cx.PutObject(o.PersistentAlbumId, stream, false);
        }
        if (o.AssociatedImages != null) {
            RemotingUtils.WriteFlexInt(31, stream);
            _cx.PutObject(o.AssociatedImages, stream, false);
        }
        if (o.AssociatedDocuments != null) {
            RemotingUtils.WriteFlexInt(32, stream);
            _cx.PutObject(o.AssociatedDocuments, stream, false);
        }
        if (o.ZalsabexAlbumId != null) {
            RemotingUtils.WriteFlexInt(33, stream);
            RemotingUtils.WriteOptionalLong(o.ZalsabexAlbumId, stream);
        }
        if (o.ZalsabexReleaseId != null) {
            RemotingUtils.WriteFlexInt(34, stream);
            RemotingUtils.WriteOptionalLong(o.ZalsabexReleaseId, stream);
        }
        // Enum values are compared with zero and sent as Int32. The zero member produces no tag,
        // just like an unset value.
        if (o.ContentSource != 0) {
            RemotingUtils.WriteFlexInt(35, stream);
            RemotingUtils.WriteInteger((Int32)o.ContentSource, stream);
        }
        if (o.ShowPerformanceDate != null) {
            RemotingUtils.WriteFlexInt(36, stream);
            // Custom value types are wrapped in a length prefix. BeginLengthPrefix returns a
            // marker, the custom writer appends its bytes, and EndLengthPrefix uses that marker to
            // fill in the length. Each Begin must be paired with its own End, in that order.
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(o.ShowPerformanceDate, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.ShowVenueName != null) {
            RemotingUtils.WriteFlexInt(37, stream);
            RemotingUtils.WriteString(o.ShowVenueName, stream);
        }
        if (o.ShowVenueCity != null) {
            RemotingUtils.WriteFlexInt(38, stream);
            RemotingUtils.WriteString(o.ShowVenueCity, stream);
        }
        if (o.ShowVenueState != null) {
            RemotingUtils.WriteFlexInt(39, stream);
            RemotingUtils.WriteString(o.ShowVenueState, stream);
        }
        if (o.ShowVenueCountry != null) {
            RemotingUtils.WriteFlexInt(40, stream);
            RemotingUtils.WriteString(o.ShowVenueCountry, stream);
        }
        if (o.ShowNotes != null) {
            RemotingUtils.WriteFlexInt(41, stream);
            // The note list is written inside a length prefix as an Int32 count followed by each
            // string. For example, two notes give count 2 and then two strings. A non-null empty
            // list still writes tag 41 with count 0.
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.ShowNotes.Count, stream);
            foreach (var val_of_list in o.ShowNotes) {
                RemotingUtils.WriteString(val_of_list, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if ((Boolean)o.HasShowData) {
            RemotingUtils.WriteFlexInt(42, stream);
            RemotingUtils.WriteBoolean(o.HasShowData, stream);
        }
        if ((Boolean)o.HasVenueData) {
            RemotingUtils.WriteFlexInt(43, stream);
            RemotingUtils.WriteBoolean(o.HasVenueData, stream);
        }
        if ((Boolean)o.IsDownloadSupported) {
            RemotingUtils.WriteFlexInt(44, stream);
            RemotingUtils.WriteBoolean(o.IsDownloadSupported, stream);
        }
        if ((Boolean)o.IsIdentified) {
            RemotingUtils.WriteFlexInt(45, stream);
            RemotingUtils.WriteBoolean(o.IsIdentified, stream);
        }
        // Title and the localized, filter and sort variants are separate fields. Each one is sent
        // only if it is itself non-null.
        if (o.Title != null) {
            RemotingUtils.WriteFlexInt(46, stream);
            RemotingUtils.WriteString(o.Title, stream);
        }
        if (o.LocalizedTitle != null) {
            RemotingUtils.WriteFlexInt(47, stream);
            _cx.PutObject(o.LocalizedTitle, stream, false);
        }
        if (o.FilterKey != null) {
            RemotingUtils.WriteFlexInt(48, stream);
            RemotingUtils.WriteString(o.FilterKey, stream);
        }
        if (o.SortKey != null) {
            RemotingUtils.WriteFlexInt(49, stream);
            RemotingUtils.WriteString(o.SortKey, stream);
        }
        // Type follows the same zero-means-omitted rule as ContentSource and is cast to Int32 on
        // the wire.
        if (o.Type != 0) {
            RemotingUtils.WriteFlexInt(50, stream);
            RemotingUtils.WriteInteger((Int32)o.Type, stream);
        }
        if (o.Rating != null) {
            RemotingUtils.WriteFlexInt(51, stream);
            RemotingUtils.WriteOptionalInteger(o.Rating, stream);
        }
        if (o.ProfileRating != null) {
            RemotingUtils.WriteFlexInt(52, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            // ProfileRating uses its own custom writer inside a length prefix, unlike Rating
            // above, which is written as a plain optional integer.
            CustomValues.Eldelin_Broker_Api_ProfileData_nullint.WriteTo(o.ProfileRating, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.Image != null) {
            RemotingUtils.WriteFlexInt(53, stream);
            _cx.PutObject(o.Image, stream, false);
        }
        if (o.Tags != null) {
            RemotingUtils.WriteFlexInt(54, stream);
            _cx.PutObject(o.Tags, stream, false);
        }
        if (o.PerformedBy != null) {
            RemotingUtils.WriteFlexInt(55, stream);
            RemotingUtils.WriteString(o.PerformedBy, stream);
        }
        if (o.LocalizedPerformedBy != null) {
            RemotingUtils.WriteFlexInt(56, stream);
            _cx.PutObject(o.LocalizedPerformedBy, stream, false);
        }
        if (o.PerformedByFilterKey != null) {
            RemotingUtils.WriteFlexInt(57, stream);
            RemotingUtils.WriteString(o.PerformedByFilterKey, stream);
        }
        if (o.PerformedBySortKey != null) {
            RemotingUtils.WriteFlexInt(58, stream);
            RemotingUtils.WriteString(o.PerformedBySortKey, stream);
        }
        if (o.LastFirstPerformedBySortKey != null) {
            RemotingUtils.WriteFlexInt(59, stream);
            RemotingUtils.WriteString(o.LastFirstPerformedBySortKey, stream);
        }
        if (o.LibraryAlbumId != null) {
            RemotingUtils.WriteFlexInt(60, stream);
            RemotingUtils.WriteOptionalLong(o.LibraryAlbumId, stream);
        }
        if (o.MainPerformers != null) {
            RemotingUtils.WriteFlexInt(61, stream);
            _cx.PutObject(o.MainPerformers, stream, false);
        }
        if ((Boolean)o.IsVariousArtists) {
            RemotingUtils.WriteFlexInt(62, stream);
            RemotingUtils.WriteBoolean(o.IsVariousArtists, stream);
        }
        // Optional doubles are written only when they have a value, so a null loudness range or
        // popularity adds no bytes.
        if (o.LoudnessRange != null) {
            RemotingUtils.WriteFlexInt(63, stream);
            RemotingUtils.WriteOptionalDouble(o.LoudnessRange, stream);
        }
        if (o.Popularity != null) {
            RemotingUtils.WriteFlexInt(64, stream);
            RemotingUtils.WriteOptionalDouble(o.Popularity, stream);
        }
        if (o.Genres != null) {
            RemotingUtils.WriteFlexInt(65, stream);
            // Genres, and Labels below, are the only nested objects written with true as the last
            // PutObject argument.
            _cx.PutObject(o.Genres, stream, true);
        }
        if (o.GenreObjects != null) {
            RemotingUtils.WriteFlexInt(66, stream);
            _cx.PutObject(o.GenreObjects, stream, false);
        }
        if (o.Labels != null) {
            RemotingUtils.WriteFlexInt(67, stream);
            _cx.PutObject(o.Labels, stream, true);
        }
        if ((Boolean)o.IsPick) {
            RemotingUtils.WriteFlexInt(68, stream);
            RemotingUtils.WriteBoolean(o.IsPick, stream);
        }
        if (o.IsFavorite != null) {
            RemotingUtils.WriteFlexInt(69, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            // IsFavorite, IsBanned and IsListenLater share one custom bool writer. Each is wrapped
            // in its own length prefix under its own tag (69, 70, 71).
            CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(o.IsFavorite, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.IsBanned != null) {
            RemotingUtils.WriteFlexInt(70, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(o.IsBanned, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.IsListenLater != null) {
            RemotingUtils.WriteFlexInt(71, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(o.IsListenLater, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.OriginalReleaseDate != null) {
            RemotingUtils.WriteFlexInt(72, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            // Every nullable date field goes through the same custom date writer inside a length
            // prefix. ImportDate is the exception and uses WriteOptionalDateTime directly.
            CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(o.OriginalReleaseDate, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.ReleaseDate != null) {
            RemotingUtils.WriteFlexInt(73, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(o.ReleaseDate, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.RecordingStartDate != null) {
            RemotingUtils.WriteFlexInt(74, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(o.RecordingStartDate, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.RecordingEndDate != null) {
            RemotingUtils.WriteFlexInt(75, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(o.RecordingEndDate, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.ImportDate != null) {
            RemotingUtils.WriteFlexInt(76, stream);
            RemotingUtils.WriteOptionalDateTime(o.ImportDate, stream);
        }
        if (o.MaxMediaNumber != null) {
            RemotingUtils.WriteFlexInt(77, stream);
            RemotingUtils.WriteOptionalInteger(o.MaxMediaNumber, stream);
        }
        if (o.MediaCount != null) {
            RemotingUtils.WriteFlexInt(78, stream);
            RemotingUtils.WriteOptionalInteger(o.MediaCount, stream);
        }
        if ((Boolean)o.ContainsExplicitContent) {
            RemotingUtils.WriteFlexInt(79, stream);
            RemotingUtils.WriteBoolean(o.ContainsExplicitContent, stream);
        }
        if ((Boolean)o.IsExportSupported) {
            RemotingUtils.WriteFlexInt(80, stream);
            RemotingUtils.WriteBoolean(o.IsExportSupported, stream);
        }
        if ((Boolean)o.IsDuplicate) {
            RemotingUtils.WriteFlexInt(81, stream);
            RemotingUtils.WriteBoolean(o.IsDuplicate, stream);
        }
        if ((Boolean)o.IsHidden) {
            RemotingUtils.WriteFlexInt(82, stream);
            RemotingUtils.WriteBoolean(o.IsHidden, stream);
        }
        if ((Boolean)o.IsLive) {
            RemotingUtils.WriteFlexInt(83, stream);
            RemotingUtils.WriteBoolean(o.IsLive, stream);
        }
        if ((Boolean)o.IsCompilation) {
            RemotingUtils.WriteFlexInt(84, stream);
            RemotingUtils.WriteBoolean(o.IsCompilation, stream);
        }
        if ((Boolean)o.IsBootleg) {
            RemotingUtils.WriteFlexInt(85, stream);
            RemotingUtils.WriteBoolean(o.IsBootleg, stream);
        }
        if (o.PlayInfo != null) {
            RemotingUtils.WriteFlexInt(86, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            // PlayInfo and PlayInfoAggregated share the same custom writer and differ only in
            // their tags (86 and 87).
            CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue.WriteTo(o.PlayInfo, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.PlayInfoAggregated != null) {
            RemotingUtils.WriteFlexInt(87, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue.WriteTo(o.PlayInfoAggregated, stream);
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }
        if (o.AlbumFormat != null) {
            RemotingUtils.WriteFlexInt(88, stream);
            _cx.PutObject(o.AlbumFormat, stream, false);
        }
        if (o.Version != null) {
            RemotingUtils.WriteFlexInt(89, stream);
            RemotingUtils.WriteString(o.Version, stream);
        }
        // AlbumId is a plain long and is omitted when it is zero, so an album with id 0 sends no
        // id field at all.
        if (o.AlbumId != 0) {
            RemotingUtils.WriteFlexInt(90, stream);
            RemotingUtils.WriteLong(o.AlbumId, stream);
        }
        if (o.Broker != null) {
            RemotingUtils.WriteFlexInt(91, stream);
            _cx.PutObject(o.Broker, stream, false);
        }
        if (o.Source != 0) {
            RemotingUtils.WriteFlexInt(92, stream);
            RemotingUtils.WriteInteger((Int32)o.Source, stream);
        }
        #pragma warning restore 0162

        // Tag 0 marks the end of the field list. All real tags start at 1, so the terminator
        // cannot be mistaken for a field.
        RemotingUtils.WriteFlexInt(0, stream);  // eom
    }

    /// <summary>
    /// Subscribes this adapter's handler to the album's Deleted event. Calling Bind twice on the
    /// same album subscribes twice, so each deletion would then be notified twice.
    /// </summary>
    public void Bind(Object obj) {
        ((Album)obj).Deleted += ev_Deleted;
    }

    /// <summary>
    /// Removes one subscription of the handler. Delegate removal matches on the target instance, so
    /// only the same adapter that called Bind can detach it.
    /// </summary>
    public void Unbind(Object obj) {
        ((Album)obj).Deleted -= ev_Deleted;
    }

    /// <summary>
    /// Serializes only the second event argument into a fresh buffer. It then sends those bytes
    /// with event id 124 against the album passed as the first argument.
    /// </summary>
    public void ev_Deleted(Album arg1, AlbumBase arg2) {
        // The buffer is disposed when the using block ends, but ToArray has already copied its
        // contents into the array passed to NotifyEvent.
        using (var stream = new MemoryStream()) {
            _cx.PutObject(arg2, stream, false);
            _cx.NotifyEvent(arg1, 124, stream.ToArray());
        }
    }

    /// <summary>
    /// Dispatches a remote call by numeric method id. Arguments are read from r starting at pos,
    /// and each read advances pos, so the read order must match the order in which the arguments
    /// were written.
    /// </summary>
    public void Call(Object obj, Int32 methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        var o = (Album)obj;
        switch(methodid) {
        case 780: {
            // For method 780, four arguments are read in order: a sooid, two enums decoded from
            // Int32 values, and a query-criteria object decoded by the context.
            var a0 = RemotingUtils.ReadSooid(r, ref pos);
            var a1 = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
            var a2 = (Zalsabex.Broker.Api.GetAlbumsMode)RemotingUtils.ReadInteger(r, ref pos);
            var a3 = (Zalsabex.Broker.Api.PerformerAlbumQueryCriteria)_cx.GetObject(r, ref pos);
            // The result arrives asynchronously. On success its value is serialized to bytes and
            // passed to cb_result; on failure the failed result is wrapped as Result<byte[]> so
            // the error reaches the caller without a value.
            o.GetAlbums(a0, a1, a2, a3, result => {
                if (result.IsSuccess) {
                    using (var stream = new MemoryStream()) {
                        _cx.PutObject(result.Value, stream, false);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    // The failure branch writes no bytes. It only converts the failed result into
                    // a Result<byte[]> for the callback.
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        }
        case 781: {
            // For method 781, the mode is decoded from an Int32 and then a boolean flag is read,
            // in that order.
            var a0 = (Zalsabex.Broker.Api.GetWorkCountsMode)RemotingUtils.ReadInteger(r, ref pos);
            var a1 = RemotingUtils.ReadBoolean(r, ref pos);
            // Uses the same success and failure handling as method 780, with the counts object
            // serialized by the context.
            o.GetWorkCounts(a0, a1, result => {
                if (result.IsSuccess) {
                    using (var stream = new MemoryStream()) {
                        _cx.PutObject(result.Value, stream, false);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        }
        case 782: {
            // Destroy reads no arguments and never invokes cb_result, so the caller gets no
            // completion signal through the callback.
            o.Destroy();
            break;
        }
        case 783: {
            // For method 783, a Guid is read. The album is then cast to ListenLaterLite, which
            // throws InvalidCastException if the album does not implement it. Nothing is passed to
            // cb_result.
            var a0 = RemotingUtils.ReadGuid(r, ref pos);
            ((ListenLaterLite)o).GetIsListenLater(a0);
            break;
        }
        default:
            // Any id other than 780 to 783 throws the remoting library's MissingMethodException,
            // not System.MissingMethodException, and names the id in the message.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
