/*
 * Connects a broker performer entity to the remoting layer. It builds proxies for remote object
 * ids and fills them from received bytes. It writes a local performer out as a tagged field list,
 * forwards two of the entity's events to remote peers, and runs numbered remote method calls on
 * the entity. Serialize emits a flex-int tag from 1 to 89 before each set field and closes the
 * record with tag 0, so these numbers are the wire contract with whatever reads the record. Bind
 * and Unbind attach and detach the event handlers, which encode payloads through the same context
 * that serialization uses, and Call reads its arguments from the request buffer in a fixed order
 * and answers queries through the supplied callback.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

/// <summary>
/// Implements ITypeAdapter for the performer type. Every member receives the entity as object and
/// casts it to the type it expects, so an object of another type throws InvalidCastException at the
/// cast.
/// </summary>
public class Eldelin_Broker_Api_Performer_Adapter : ITypeAdapter {
    /// <summary>
    /// Remoting context shared by every member: it writes nested objects, decodes object arguments
    /// and delivers event notifications. It is set once in the constructor and never replaced.
    /// </summary>
    private readonly IRemotingContext _cx;

    /// <summary>
    /// The context is stored exactly as given, with no null check in this constructor.
    /// </summary>
    public Eldelin_Broker_Api_Performer_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// Makes a proxy for the remote object id oid, passing the shared context along. Nothing is
    /// read from the wire here; field values reach the proxy later through Populate.
    /// </summary>
    public Object Create(long oid) 
    {
        return new Eldelin_Broker_Api_Performer_Proxy(_cx, oid);
    }

    /// <summary>
    /// obj must be the proxy type made by Create. The mappings, the initial flag and the buffer are
    /// handed to the proxy's own Populate, and pos is passed by reference, so the bytes the proxy
    /// consumes move the caller's read position forward.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) 
    {
        var proxy = (Eldelin_Broker_Api_Performer_Proxy)obj;

        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each set field as a flex-int tag followed by its value, in ascending tag order.
    /// Fields that are null, false, zero or without a value are skipped, so on the wire a missing
    /// tag stands for the default. Object-valued fields go through the context's PutObject, and
    /// strings and primitives go through the RemotingUtils writers.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var entity = (Zalsabex.Broker.Api.Performer)obj;

        // Nested objects are written with PutObject and false as the last argument, the same form
        // this class uses for event payloads and call results.
        if(entity.AvailableSources != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(entity.AvailableSources, stream, false);
        }

        // A boolean is written only when it is true, so the value after tag 2 is always true. A
        // false flag shows up only as the absence of its tag; the same applies to every boolean
        // tag below.
        if(entity.IsLoading) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(entity.IsLoading, stream);
        }

        if(entity.IsAvailable) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(entity.IsAvailable, stream);
        }

        if(entity.Biography != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(entity.Biography, stream, false);
        }

        if(entity.ClassicalBiography != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(entity.ClassicalBiography, stream, false);
        }

        if(entity.Country != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(entity.Country, stream);
        }

        if(entity.YearsActive != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            // The custom encoder's bytes are bracketed by BeginLengthPrefix and EndLengthPrefix,
            // and the marker from Begin is passed to End. Tags 80 to 86 use the same pattern.
            var cb_YearsActive = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).WriteTo(entity.YearsActive, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_YearsActive);
        }

        if(entity.SourcePerformerIds != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(entity.SourcePerformerIds, stream, false);
        }

        // Nullable fields are tested with HasValue but written with the Optional writers, which
        // take the nullable itself. A null value writes no tag at all.
        if(entity.ExternalPerformerId.HasValue) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteOptionalSooid(entity.ExternalPerformerId, stream);
        }

        if(entity.RelationshipsReady) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(entity.RelationshipsReady, stream);
        }

        if(entity.MemberOf != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(entity.MemberOf, stream, false);
        }

        if(entity.Members != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(entity.Members, stream, false);
        }

        if(entity.Conducted != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(entity.Conducted, stream, false);
        }

        if(entity.Conductors != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(entity.Conductors, stream, false);
        }

        if(entity.Founded != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(entity.Founded, stream, false);
        }

        if(entity.Founders != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(entity.Founders, stream, false);
        }

        if(entity.AlsoPerformedAs != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(entity.AlsoPerformedAs, stream, false);
        }

        if(entity.SimilarTo != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(entity.SimilarTo, stream, false);
        }

        if(entity.ComposerSimilarTo != null) {
            RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(entity.ComposerSimilarTo, stream, false);
        }

        if(entity.Influenced != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(entity.Influenced, stream, false);
        }

        if(entity.Followed != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(entity.Followed, stream, false);
        }

        if(entity.CollaboratorWith != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(entity.CollaboratorWith, stream, false);
        }

        if(entity.IsAssociatedWith != null) {
            RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(entity.IsAssociatedWith, stream, false);
        }

        if(entity.StudiedWith != null) {
            RemotingUtils.WriteFlexInt(24, stream);
            _cx.PutObject(entity.StudiedWith, stream, false);
        }

        if(entity.RelativeOf != null) {
            RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(entity.RelativeOf, stream, false);
        }

        if(entity.SiblingOf != null) {
            RemotingUtils.WriteFlexInt(26, stream);
            _cx.PutObject(entity.SiblingOf, stream, false);
        }

        if(entity.ChildOf != null) {
            RemotingUtils.WriteFlexInt(27, stream);
            _cx.PutObject(entity.ChildOf, stream, false);
        }

        if(entity.ParentOf != null) {
            RemotingUtils.WriteFlexInt(28, stream);
            _cx.PutObject(entity.ParentOf, stream, false);
        }

        if(entity.GrandparentOf != null) {
            RemotingUtils.WriteFlexInt(29, stream);
            _cx.PutObject(entity.GrandparentOf, stream, false);
        }

        if(entity.GrandchildOf != null) {
            RemotingUtils.WriteFlexInt(30, stream);
            _cx.PutObject(entity.GrandchildOf, stream, false);
        }

        if(entity.MarriedTo != null) {
            RemotingUtils.WriteFlexInt(31, stream);
            _cx.PutObject(entity.MarriedTo, stream, false);
        }

        if(entity.Periods != null) {
            RemotingUtils.WriteFlexInt(32, stream);
            _cx.PutObject(entity.Periods, stream, false);
        }

        if(entity.Genres != null) {
            RemotingUtils.WriteFlexInt(33, stream);
            _cx.PutObject(entity.Genres, stream, false);
        }

        if(entity.LocalGenres != null) {
            RemotingUtils.WriteFlexInt(34, stream);
            _cx.PutObject(entity.LocalGenres, stream, false);
        }

        if(entity.MetadataGenres != null) {
            RemotingUtils.WriteFlexInt(35, stream);
            _cx.PutObject(entity.MetadataGenres, stream, false);
        }

        if(entity.EditGenres != null) {
            RemotingUtils.WriteFlexInt(36, stream);
            _cx.PutObject(entity.EditGenres, stream, false);
        }

        if(entity.RelatedUrls != null) {
            RemotingUtils.WriteFlexInt(37, stream);
            _cx.PutObject(entity.RelatedUrls, stream, false);
        }

        if(entity.CatalogNumberingSystemNames != null) {
            RemotingUtils.WriteFlexInt(38, stream);
            _cx.PutObject(entity.CatalogNumberingSystemNames, stream, false);
        }

        if(entity.PersistentPerformerId != null) {
            RemotingUtils.WriteFlexInt(39, stream);
            _cx.PutObject(entity.PersistentPerformerId, stream, false);
        }

        if(entity.ZalsabexPerformerId.HasValue) {
            RemotingUtils.WriteFlexInt(40, stream);
            RemotingUtils.WriteOptionalLong(entity.ZalsabexPerformerId, stream);
        }

        if(entity.Name != null) {
            RemotingUtils.WriteFlexInt(41, stream);
            RemotingUtils.WriteString(entity.Name, stream);
        }

        if(entity.LocalizedName != null) {
            RemotingUtils.WriteFlexInt(42, stream);
            _cx.PutObject(entity.LocalizedName, stream, false);
        }

        if(entity.Description != null) {
            RemotingUtils.WriteFlexInt(43, stream);
            RemotingUtils.WriteString(entity.Description, stream);
        }

        // The enum is compared and written as its int value. 0 counts as unset and is omitted, and
        // Source at tag 89 follows the same rule.
        if((int)entity.Type != 0) {
            RemotingUtils.WriteFlexInt(44, stream);
            RemotingUtils.WriteInteger((int)entity.Type, stream);
        }

        if(entity.SortKey != null) {
            RemotingUtils.WriteFlexInt(45, stream);
            RemotingUtils.WriteString(entity.SortKey, stream);
        }

        if(entity.FilterKey != null) {
            RemotingUtils.WriteFlexInt(46, stream);
            RemotingUtils.WriteString(entity.FilterKey, stream);
        }

        if(entity.LastFirstName != null) {
            RemotingUtils.WriteFlexInt(47, stream);
            RemotingUtils.WriteString(entity.LastFirstName, stream);
        }

        if(entity.LastFirstSortKey != null) {
            RemotingUtils.WriteFlexInt(48, stream);
            RemotingUtils.WriteString(entity.LastFirstSortKey, stream);
        }

        if(entity.IsExportSupported) {
            RemotingUtils.WriteFlexInt(49, stream);
            RemotingUtils.WriteBoolean(entity.IsExportSupported, stream);
        }

        if(entity.IsComposerExportSupported) {
            RemotingUtils.WriteFlexInt(50, stream);
            RemotingUtils.WriteBoolean(entity.IsComposerExportSupported, stream);
        }

        if(entity.PerformerTags != null) {
            RemotingUtils.WriteFlexInt(51, stream);
            _cx.PutObject(entity.PerformerTags, stream, false);
        }

        if(entity.ComposerTags != null) {
            RemotingUtils.WriteFlexInt(52, stream);
            _cx.PutObject(entity.ComposerTags, stream, false);
        }

        if(entity.Avatar != null) {
            RemotingUtils.WriteFlexInt(53, stream);
            _cx.PutObject(entity.Avatar, stream, false);
        }

        if(entity.AvatarCount.HasValue) {
            RemotingUtils.WriteFlexInt(54, stream);
            RemotingUtils.WriteOptionalInteger(entity.AvatarCount, stream);
        }

        if(entity.Photo != null) {
            RemotingUtils.WriteFlexInt(55, stream);
            _cx.PutObject(entity.Photo, stream, false);
        }

        if(entity.PhotoCount.HasValue) {
            RemotingUtils.WriteFlexInt(56, stream);
            RemotingUtils.WriteOptionalInteger(entity.PhotoCount, stream);
        }

        if(entity.HasLegacyImage) {
            RemotingUtils.WriteFlexInt(57, stream);
            RemotingUtils.WriteBoolean(entity.HasLegacyImage, stream);
        }

        if(entity.MainPerformerAlbumCount.HasValue) {
            RemotingUtils.WriteFlexInt(58, stream);
            RemotingUtils.WriteOptionalInteger(entity.MainPerformerAlbumCount, stream);
        }

        if(entity.MainPerformerAlbumCountIncludingHidden.HasValue) {
            RemotingUtils.WriteFlexInt(59, stream);
            RemotingUtils.WriteOptionalInteger(entity.MainPerformerAlbumCountIncludingHidden, stream);
        }

        if(entity.WorkCount.HasValue) {
            RemotingUtils.WriteFlexInt(60, stream);
            RemotingUtils.WriteOptionalInteger(entity.WorkCount, stream);
        }

        if(entity.PerformerPopularity.HasValue) {
            RemotingUtils.WriteFlexInt(61, stream);
            RemotingUtils.WriteOptionalDouble(entity.PerformerPopularity, stream);
        }

        if(entity.ComposerPopularity.HasValue) {
            RemotingUtils.WriteFlexInt(62, stream);
            RemotingUtils.WriteOptionalDouble(entity.ComposerPopularity, stream);
        }

        if(entity.Classicalness.HasValue) {
            RemotingUtils.WriteFlexInt(63, stream);
            RemotingUtils.WriteOptionalDouble(entity.Classicalness, stream);
        }

        if(entity.Composerness.HasValue) {
            RemotingUtils.WriteFlexInt(64, stream);
            RemotingUtils.WriteOptionalDouble(entity.Composerness, stream);
        }

        if(entity.Conductorness.HasValue) {
            RemotingUtils.WriteFlexInt(65, stream);
            RemotingUtils.WriteOptionalDouble(entity.Conductorness, stream);
        }

        if(entity.Ensembleness.HasValue) {
            RemotingUtils.WriteFlexInt(66, stream);
            RemotingUtils.WriteOptionalDouble(entity.Ensembleness, stream);
        }

        if(entity.Producerness.HasValue) {
            RemotingUtils.WriteFlexInt(67, stream);
            RemotingUtils.WriteOptionalDouble(entity.Producerness, stream);
        }

        if(entity.Performerness.HasValue) {
            RemotingUtils.WriteFlexInt(68, stream);
            RemotingUtils.WriteOptionalDouble(entity.Performerness, stream);
        }

        if(entity.AlbumArtistness.HasValue) {
            RemotingUtils.WriteFlexInt(69, stream);
            RemotingUtils.WriteOptionalDouble(entity.AlbumArtistness, stream);
        }

        if(entity.IsClassicalComposer) {
            RemotingUtils.WriteFlexInt(70, stream);
            RemotingUtils.WriteBoolean(entity.IsClassicalComposer, stream);
        }

        if(entity.IsPerformerInteresting) {
            RemotingUtils.WriteFlexInt(71, stream);
            RemotingUtils.WriteBoolean(entity.IsPerformerInteresting, stream);
        }

        if(entity.IsProductionInteresting) {
            RemotingUtils.WriteFlexInt(72, stream);
            RemotingUtils.WriteBoolean(entity.IsProductionInteresting, stream);
        }

        if(entity.IsComposerInteresting) {
            RemotingUtils.WriteFlexInt(73, stream);
            RemotingUtils.WriteBoolean(entity.IsComposerInteresting, stream);
        }

        if(entity.IsIdentified) {
            RemotingUtils.WriteFlexInt(74, stream);
            RemotingUtils.WriteBoolean(entity.IsIdentified, stream);
        }

        if(entity.IsVariousArtists) {
            RemotingUtils.WriteFlexInt(75, stream);
            RemotingUtils.WriteBoolean(entity.IsVariousArtists, stream);
        }

        if(entity.IsUnknownComposer) {
            RemotingUtils.WriteFlexInt(76, stream);
            RemotingUtils.WriteBoolean(entity.IsUnknownComposer, stream);
        }

        if(entity.IsNameOnly) {
            RemotingUtils.WriteFlexInt(77, stream);
            RemotingUtils.WriteBoolean(entity.IsNameOnly, stream);
        }

        if(entity.BirthPlace != null) {
            RemotingUtils.WriteFlexInt(78, stream);
            RemotingUtils.WriteString(entity.BirthPlace, stream);
        }

        if(entity.DeathPlace != null) {
            RemotingUtils.WriteFlexInt(79, stream);
            RemotingUtils.WriteString(entity.DeathPlace, stream);
        }

        if(entity.BirthDate != null) {
            RemotingUtils.WriteFlexInt(80, stream);
            var cb_BirthDate = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(entity.BirthDate, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_BirthDate);
        }

        if(entity.DeathDate != null) {
            RemotingUtils.WriteFlexInt(81, stream);
            var cb_DeathDate = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(entity.DeathDate, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_DeathDate);
        }

        // IsFavorite, IsBanned and IsListenLater at tags 82 to 84 share one ProfileData<bool>
        // custom encoder and differ only in their tag.
        if(entity.IsFavorite != null) {
            RemotingUtils.WriteFlexInt(82, stream);
            var cb_IsFavorite = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(entity.IsFavorite, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_IsFavorite);
        }

        if(entity.IsBanned != null) {
            RemotingUtils.WriteFlexInt(83, stream);
            var cb_IsBanned = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(entity.IsBanned, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_IsBanned);
        }

        if(entity.IsListenLater != null) {
            RemotingUtils.WriteFlexInt(84, stream);
            var cb_IsListenLater = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(entity.IsListenLater, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_IsListenLater);
        }

        if(entity.PlayInfo != null) {
            RemotingUtils.WriteFlexInt(85, stream);
            var cb_PlayInfo = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).WriteTo(entity.PlayInfo, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_PlayInfo);
        }

        if(entity.FavoriteCount != null) {
            RemotingUtils.WriteFlexInt(86, stream);
            var cb_FavoriteCount = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.Broker.Api.ProfileData<int>>)CustomValues.Eldelin_Broker_Api_ProfileData_int_CustomValue).WriteTo(entity.FavoriteCount, stream);
            RemotingUtils.EndLengthPrefix(stream, cb_FavoriteCount);
        }

        // PerformerId uses 0 as its unset value, so an id of 0 is not written and cannot be told
        // apart on the wire from an id that was never set.
        if(entity.PerformerId != 0) {
            RemotingUtils.WriteFlexInt(87, stream);
            RemotingUtils.WriteLong(entity.PerformerId, stream);
        }

        if(entity.Broker != null) {
            RemotingUtils.WriteFlexInt(88, stream);
            _cx.PutObject(entity.Broker, stream, false);
        }

        if((int)entity.Source != 0) {
            RemotingUtils.WriteFlexInt(89, stream);
            RemotingUtils.WriteInteger((int)entity.Source, stream);
        }

        // Tag 0 closes the field list and is written even when no field was set. In that case the
        // record consists of this terminator alone.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Subscribes the two forwarding handlers to the entity's events. Each Bind should be matched
    /// by exactly one Unbind on the same entity, because a second Bind adds the handlers again and
    /// every event would then be sent twice.
    /// </summary>
    public void Bind(object obj) {
        var entity = (Zalsabex.Broker.Api.Performer)obj;

        entity.Deleted += ev_Deleted;
        entity.AvailableSourcesChanged += ev_AvailableSourcesChanged;
    }

    /// <summary>
    /// Removes the handlers Bind added, naming the same methods so the delegates compare equal and
    /// are actually taken off the events.
    /// </summary>
    public void Unbind(object obj) {
        var entity = (Zalsabex.Broker.Api.Performer)obj;

        entity.Deleted -= ev_Deleted;
        entity.AvailableSourcesChanged -= ev_AvailableSourcesChanged;
    }

    /// <summary>
    /// Encodes arg2 with PutObject into a fresh memory buffer and sends the bytes as event 130,
    /// reported against arg1.
    /// </summary>
    public void ev_Deleted(Zalsabex.Broker.Api.Performer arg1, Zalsabex.Broker.Api.PerformerBase arg2) {
        using (var evt_buffer = new MemoryStream()) {
            _cx.PutObject(arg2, evt_buffer, false);

            // ToArray is called inside the using block, before the stream is disposed, and gives
            // the payload bytes written so far.
            _cx.NotifyEvent(arg1, 130, evt_buffer.ToArray());
        }
    }

    /// <summary>
    /// Event 131 carries no payload, only its id and the object it concerns, so
    /// RemotingUtils.EmptyBytes is sent.
    /// </summary>
    public void ev_AvailableSourcesChanged(Zalsabex.Broker.Api.Performer obj) 
    {
        _cx.NotifyEvent(obj, 131, RemotingUtils.EmptyBytes);
    }

    /// <summary>
    /// Runs a remote call chosen by method id. Arguments are read from r starting at pos, and each
    /// read moves pos forward, so they must be consumed in exactly the order and encoding the
    /// caller wrote them. The query methods answer through cb_result once the entity's own callback
    /// fires, ids 789 and 790 return without invoking cb_result, and an unknown id throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var entity = (Zalsabex.Broker.Api.Performer)obj;

        switch(methodid) {
            // Id 786 calls GetAlbums with a single MediaSource. It reads a Sooid, then two ints
            // cast to MediaSource and GetAlbumsMode, then a criteria object decoded by the
            // context.
            case 786: {
                var source = RemotingUtils.ReadSooid(r, ref pos);
                var source2 = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                var getAlbumsMode = (Zalsabex.Broker.Api.GetAlbumsMode)RemotingUtils.ReadInteger(r, ref pos);
                var performerAlbumQueryCriteria = (Zalsabex.Broker.Api.PerformerAlbumQueryCriteria)_cx.GetObject(r, ref pos);
                // If GetAlbums completes asynchronously, this delegate can run after Call has
                // returned. It does not use r or pos, and only cb_result ties it to this request.
                entity.GetAlbums(source, source2, getAlbumsMode, performerAlbumQueryCriteria, delegate (Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>> result)
                {
                    // On success the query is serialized with PutObject, and its bytes become a
                    // successful Result<byte[]>.
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            _cx.PutObject(result.Value, stream, false);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        // On failure the typed result is passed to a Result<byte[]> constructor
                        // instead of serializing a value.
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
                );
                break;
            }

            // Id 787 calls GetAlbums with a list of sources and answers with an AlbumLiteVersions
            // query, encoded the same way as in 786.
            case 787: {
                var source3 = RemotingUtils.ReadSooid(r, ref pos);
                // This int is read and dropped. It still has to be consumed so that the element
                // count after it is read from the right position.
                RemotingUtils.ReadInteger(r, ref pos);
                int capacity = RemotingUtils.ReadInteger(r, ref pos);
                // The count is checked against the bytes left in r before anything is allocated,
                // which rejects negative counts and bounds the list capacity. For example, with
                // r.Length 40 and pos 30, a count of 11 throws and a count of 10 passes.
                if (capacity < 0 || capacity > r.Length - pos) {
                    throw new InvalidDataException("invalid element count: " + capacity);
                }
                // Each element is read as an int and cast to MediaSource. A C# enum cast does no
                // range check, so values outside the enum pass through unchanged.
                List<Zalsabex.Broker.Api.MediaSource> list = new List<Zalsabex.Broker.Api.MediaSource>(capacity);
                for (int i = 0; i < capacity; i++) {
                    var item = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                    list.Add(item);
                }

                var getAlbumsMode2 = (Zalsabex.Broker.Api.GetAlbumsMode)RemotingUtils.ReadInteger(r, ref pos);
                var performerAlbumQueryCriteria2 = (Zalsabex.Broker.Api.PerformerAlbumQueryCriteria)_cx.GetObject(r, ref pos);
                entity.GetAlbums(source3, list, getAlbumsMode2, performerAlbumQueryCriteria2, delegate (Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLiteVersions>> result)
                {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            _cx.PutObject(result.Value, stream, false);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
                );
                break;
            }

            // Id 788 calls GetWorks and is laid out like 786, with GetWorksMode and a work
            // criteria object. It answers with a WorkLite query.
            case 788: {
                var source4 = RemotingUtils.ReadSooid(r, ref pos);
                var source5 = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                var getWorksMode = (Zalsabex.Broker.Api.GetWorksMode)RemotingUtils.ReadInteger(r, ref pos);
                var performerWorkQueryCriteria = (Zalsabex.Broker.Api.PerformerWorkQueryCriteria)_cx.GetObject(r, ref pos);
                entity.GetWorks(source4, source5, getWorksMode, performerWorkQueryCriteria, delegate (Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite>> result)
                {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            _cx.PutObject(result.Value, stream, false);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                }
                );
                break;
            }

            // Id 789 takes no arguments and calls Destroy directly, and nothing is sent back
            // through cb_result.
            case 789: {
                entity.Destroy();
                break;
            }

            // Id 790 reads an account key Guid and calls GetIsListenLater on the entity cast to
            // ListenLaterLite. Nothing from the call is sent back, and cb_result is not called.
            case 790: {
                var accountKey = RemotingUtils.ReadGuid(r, ref pos);
                ((Zalsabex.Broker.Api.ListenLaterLite)entity).GetIsListenLater(accountKey);
                break;
            }

            // Any other id throws the remoting layer's MissingMethodException, not
            // System.MissingMethodException, with the id in the message.
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
            }
        }
    }
}
