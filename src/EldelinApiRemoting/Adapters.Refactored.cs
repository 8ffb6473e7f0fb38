/*
 * Bridges broker API result types and a remoting context, with one adapter class per type, each
 * implementing the same ITypeAdapter members. For incoming objects, Create builds a proxy bound to
 * the context and an object id, and Populate hands the received bytes to that proxy. For outgoing
 * objects, Serialize writes each field that differs from its default as a flex-int tag followed by
 * its value, nests objects through the context, and closes the record with tag 0. Call decodes a
 * numeric method id and invokes the matching member on the real object; unknown ids raise the
 * remoting MissingMethodException picked by the alias below.
 */
using System;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

/// <summary>
/// Adapter for UnifiedSearchResults, the widest record here with 26 field tags; tags 24 and 25
/// carry a boolean and an integer instead of a nested object.
/// </summary>
public class Eldelin_Broker_Api_UnifiedSearchResults_Adapter : ITypeAdapter
{
    /// <summary>
    /// Context shared by this adapter's methods: it is handed to each proxy Create builds, and it
    /// writes each nested object in Serialize.
    /// </summary>
    private readonly IRemotingContext _cx;

    /// <summary>
    /// The context is stored as given and never replaced, so one adapter instance serves one
    /// context.
    /// </summary>
    public Eldelin_Broker_Api_UnifiedSearchResults_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Returns a proxy identified by oid rather than a real UnifiedSearchResults, and gives it the
    /// same context this adapter holds.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_UnifiedSearchResults_Proxy(_cx, oid);
    }
    /// <summary>
    /// Reading is delegated entirely to the proxy. pos is passed by reference, so whatever position
    /// the proxy leaves is what the caller sees afterwards.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // A direct cast, so an object of any type other than the proxy from Create throws
        // InvalidCastException before anything is read.
        Eldelin_Broker_Api_UnifiedSearchResults_Proxy h = (Eldelin_Broker_Api_UnifiedSearchResults_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes only the fields that differ from their default, each preceded by its fixed tag, in
    /// ascending tag order. Example: an instance whose only set members are Albums and Tags
    /// produces tag 14, the Albums object, tag 22, the Tags object, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        UnifiedSearchResults h = (UnifiedSearchResults)obj;
        // Reference fields are tested for null. A null field writes nothing at all, not even its
        // tag, so absence is encoded by omission.
        if(h.TopPerformer != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // The same false argument is passed for every nested object in this file; its meaning
            // is defined by the context.
            _cx.PutObject(h.TopPerformer, stream, false);
        }
        if(h.TopComposer != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.TopComposer, stream, false);
        }
        if(h.TopAlbum != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.TopAlbum, stream, false);
        }
        if(h.TopTrack != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.TopTrack, stream, false);
        }
        if(h.TopWork != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.TopWork, stream, false);
        }
        if(h.TopLibraryPerformer != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.TopLibraryPerformer, stream, false);
        }
        if(h.TopLibraryComposer != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.TopLibraryComposer, stream, false);
        }
        if(h.TopLibraryAlbum != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.TopLibraryAlbum, stream, false);
        }
        if(h.TopLibraryTrack != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.TopLibraryTrack, stream, false);
        }
        if(h.TopLibraryWork != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(h.TopLibraryWork, stream, false);
        }
        if(h.TopSearchResults != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(h.TopSearchResults, stream, false);
        }
        if(h.Performers != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        if(h.Composers != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(h.Composers, stream, false);
        }
        if(h.Albums != null)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        if(h.Tracks != null)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(h.Tracks, stream, false);
        }
        if(h.ZenvenexSongs != null)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(h.ZenvenexSongs, stream, false);
        }
        if(h.ZenvenexVenues != null)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(h.ZenvenexVenues, stream, false);
        }
        if(h.Works != null)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(h.Works, stream, false);
        }
        if(h.Playlists != null)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(h.Playlists, stream, false);
        }
        if(h.Labels != null)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(h.Labels, stream, false);
        }
        if(h.Genres != null)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(h.Genres, stream, false);
        }
        if(h.Tags != null)
        {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(h.Tags, stream, false);
        }
        if(h.Channels != null)
        {
            RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(h.Channels, stream, false);
        }
        // Only true is written, so the boolean after tag 24 is always true, and false is carried
        // by leaving the tag out.
        if(h.IsClassical)
        {
            RemotingUtils.WriteFlexInt(24, stream);
            RemotingUtils.WriteBoolean(h.IsClassical, stream);
        }
        // The enum is compared and written through its int value. A state with value 0 is omitted,
        // while a value of 2, for example, writes tag 25 and then the integer 2.
        if((int) (h.SearchResultState) != 0)
        {
            RemotingUtils.WriteFlexInt(25, stream);
            RemotingUtils.WriteInteger((int) (h.SearchResultState), stream);
        }
        if(h.SearchPageEvent != null)
        {
            RemotingUtils.WriteFlexInt(26, stream);
            _cx.PutObject(h.SearchPageEvent, stream, false);
        }
        // Tag 0 ends the record. It is written even when no field was, so an instance with every
        // field at its default serializes to this single tag.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Bind and Unbind are empty for this type, so attaching an instance to the context or
    /// detaching it needs no per-object setup or cleanup here.
    /// </summary>
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Dispatches a remote call by id. Method ids in this file run from 770 to 776, one set per
    /// type with none shared. Here r, pos and cb_result go unused, because disposal takes no
    /// arguments and sends no reply.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so a wrong object type fails even when the method id is
        // unknown.
        UnifiedSearchResults h = (UnifiedSearchResults)obj;
        switch (methodid) 
        {
            // Requires the object to implement IDisposable; otherwise the explicit cast throws
            // InvalidCastException, and nothing is reported through cb_result.
            case 776:
                ((IDisposable)h).Dispose();
                return;
            default:
                // The message includes the rejected id, for example "unknown method id: 777".
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for SearchResults. It has the same shape as the one above, with eleven nested-object
/// tags and disposal under method id 775.
/// </summary>
public class Eldelin_Broker_Api_SearchResults_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SearchResults_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        // As with the other adapters, a proxy is made from the id alone; its fields arrive later
        // through Populate.
        return new Eldelin_Broker_Api_SearchResults_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_SearchResults_Proxy h = (Eldelin_Broker_Api_SearchResults_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Tags restart at 1 for each type, so tag 1 means Labels here but TopPerformer in the unified
    /// results. A tag has meaning only together with the type being written.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        SearchResults h = (SearchResults)obj;
        if(h.Labels != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Labels, stream, false);
        }
        if(h.Genres != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Genres, stream, false);
        }
        if(h.MainPerformers != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.MainPerformers, stream, false);
        }
        if(h.Performers != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        if(h.Production != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.Production, stream, false);
        }
        if(h.Composers != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.Composers, stream, false);
        }
        if(h.Playlists != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.Playlists, stream, false);
        }
        if(h.Albums != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        if(h.Tracks != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.Tracks, stream, false);
        }
        if(h.Works != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(h.Works, stream, false);
        }
        if(h.Tags != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(h.Tags, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        SearchResults h = (SearchResults)obj;
        switch (methodid) 
        {
            // Disposal through IDisposable, under its own id; the call arguments are ignored just
            // as in the unified results adapter.
            case 775:
                ((IDisposable)h).Dispose();
                return;
            default:
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for ProfileStats. It mixes value fields with nested objects and is retired through
/// Discard rather than Dispose.
/// </summary>
public class Eldelin_Broker_Api_ProfileStats_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ProfileStats_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ProfileStats_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ProfileStats_Proxy h = (Eldelin_Broker_Api_ProfileStats_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Same tag-then-value layout as the search adapters. Booleans, strings, integers and objects
    /// each use a different writer, chosen per field.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        ProfileStats h = (ProfileStats)obj;
        // IsProfileEmpty follows the same rule as the other booleans: false is never written.
        if(h.IsProfileEmpty)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.IsProfileEmpty, stream);
        }
        // Period is a string, written directly with WriteString instead of through the context. An
        // empty but non-null string is still written, since only null is skipped.
        if(h.Period != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.Period, stream);
        }
        if(h.ValidPeriods != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.ValidPeriods, stream, false);
        }
        if(h.TopPerformers != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.TopPerformers, stream, false);
        }
        // Zero minutes looks the same as absence in the output: 0 omits tag 5, while 45 writes tag
        // 5 and then the integer 45.
        if(h.MaxPerformerPlayTimeMinutes != 0)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(h.MaxPerformerPlayTimeMinutes, stream);
        }
        if(h.TopAlbums != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.TopAlbums, stream, false);
        }
        if(h.MaxAlbumPlayTimeMinutes != 0)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(h.MaxAlbumPlayTimeMinutes, stream);
        }
        if(h.Genres != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.Genres, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        ProfileStats h = (ProfileStats)obj;
        switch (methodid) 
        {
            // Id 774 calls Discard; no result or acknowledgement is sent through cb_result.
            case 774:
                h.Discard();
                return;
            default:
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for ProfileListening, the only type in this file whose Call reads arguments and returns
/// a value.
/// </summary>
public class Eldelin_Broker_Api_ProfileListening_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ProfileListening_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ProfileListening_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ProfileListening_Proxy h = (Eldelin_Broker_Api_ProfileListening_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        ProfileListening h = (ProfileListening)obj;
        // The daily and weekly series and the dates are nested objects. The total and maxima that
        // follow are plain integers, skipped when zero.
        if(h.DailyPlayTimeMinutes != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.DailyPlayTimeMinutes, stream, false);
        }
        if(h.Dates != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Dates, stream, false);
        }
        if(h.WeeklyPlayTimeMinutes != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.WeeklyPlayTimeMinutes, stream, false);
        }
        if(h.TotalPlayTimeMinutes != 0)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(h.TotalPlayTimeMinutes, stream);
        }
        if(h.MaxDailyPlayTimeMinutes != 0)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(h.MaxDailyPlayTimeMinutes, stream);
        }
        if(h.MaxWeeklyPlayTimeMinutes != 0)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(h.MaxWeeklyPlayTimeMinutes, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Two ids are accepted: 772 reads arguments and answers through cb_result, and 773 discards
    /// the object without answering.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        ProfileListening h = (ProfileListening)obj;
        switch (methodid) 
        {
            case 772:
            {
                // Both reads share pos, so their order decides which value becomes start and which
                // becomes weeksToRequest; swapping the two lines would swap their meanings.
                int start = RemotingUtils.ReadInteger(r, ref pos);
                int weeksToRequest = RemotingUtils.ReadInteger(r, ref pos);
                // The reply is produced inside the callback given to GetDetails, not by Call
                // itself, so cb_result runs whenever GetDetails invokes that callback.
                h.GetDetails(start, weeksToRequest, new Base.ResultCallback<ProfileListeningDetails>(delegate(Base.Result<ProfileListeningDetails> result)
                {
                    if(result.IsSuccess)
                    {
                        // Each reply gets a fresh MemoryStream holding the serialized details. Its
                        // bytes are copied out with ToArray before the using block disposes the
                        // stream.
                        using ( MemoryStream stream = new MemoryStream() ) 
                        {
                            _cx.PutObject(result.Value, stream, false);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                    {
                        // On failure, the typed result is converted to a plain Base.Result and
                        // wrapped again, so the caller receives the failure without any serialized
                        // bytes.
                        cb_result(new Base.Result<byte[]>((Base.Result)result));
                    }
                }));
                // Call returns right after handing off the callback. An exception thrown by
                // GetDetails itself escapes from Call, while a failure reported through the
                // callback takes the branch above.
                return;
            }
            case 773:
                h.Discard();
                return;
            default:
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for FolderBrowserToplevel, with two nested-object fields and Discard under id 771.
/// </summary>
public class Eldelin_Broker_Api_FolderBrowserToplevel_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_FolderBrowserToplevel_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_FolderBrowserToplevel_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_FolderBrowserToplevel_Proxy h = (Eldelin_Broker_Api_FolderBrowserToplevel_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        FolderBrowserToplevel h = (FolderBrowserToplevel)obj;
        if(h.RootFolders != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.RootFolders, stream, false);
        }
        if(h.FavoriteFolders != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.FavoriteFolders, stream, false);
        }
        // A browser with neither folder list set writes only this terminator.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        FolderBrowserToplevel h = (FolderBrowserToplevel)obj;
        switch (methodid) 
        {
            case 771:
                h.Discard();
                return;
            default:
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for DiscoverResult, with fifteen nested-object tags and disposal under id 770.
/// </summary>
public class Eldelin_Broker_Api_DiscoverResult_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DiscoverResult_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DiscoverResult_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DiscoverResult_Proxy h = (Eldelin_Broker_Api_DiscoverResult_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Fields are emitted in tag order, whichever of them are set. Example: a result carrying only
    /// HotTracks and Works writes tag 1 with Works, then tag 15 with HotTracks, then 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        DiscoverResult h = (DiscoverResult)obj;
        if(h.Works != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Works, stream, false);
        }
        if(h.MainPerformers != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.MainPerformers, stream, false);
        }
        if(h.AlbumsReleasedInThePast != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.AlbumsReleasedInThePast, stream, false);
        }
        if(h.RecentlyImportedAlbums != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.RecentlyImportedAlbums, stream, false);
        }
        if(h.RecentlyReleasedAlbums != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.RecentlyReleasedAlbums, stream, false);
        }
        if(h.BlastFromPastAlbums != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.BlastFromPastAlbums, stream, false);
        }
        if(h.AlbumsFromMuchPlayedStyle != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.AlbumsFromMuchPlayedStyle, stream, false);
        }
        if(h.TrackCollaborations != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.TrackCollaborations, stream, false);
        }
        if(h.Collaborators != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.Collaborators, stream, false);
        }
        if(h.Labels != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(h.Labels, stream, false);
        }
        if(h.StyleDecades != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(h.StyleDecades, stream, false);
        }
        if(h.LabelDecades != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(h.LabelDecades, stream, false);
        }
        if(h.Styles != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(h.Styles, stream, false);
        }
        if(h.Decades != null)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(h.Decades, stream, false);
        }
        if(h.HotTracks != null)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(h.HotTracks, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        DiscoverResult h = (DiscoverResult)obj;
        switch (methodid) 
        {
            // Like the two search adapters, this type is disposed through IDisposable rather than
            // a Discard method, so it must implement that interface.
            case 770:
                ((IDisposable)h).Dispose();
                return;
            default:
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
