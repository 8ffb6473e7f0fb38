/*
 * Connects UnifiedSearchResults to the remoting layer through one IRemotingContext supplied at
 * construction. Create makes a proxy for a remote oid, and Populate passes received bytes and the
 * read position on to that proxy. Serialize turns a local instance into a run of tag and value
 * pairs, handing nested objects to the context's PutObject. Call maps a numeric method id onto the
 * local instance. Bind and Unbind do nothing, so the adapter keeps no per-object state beyond the
 * shared context.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

/// <summary>
/// Adapter for UnifiedSearchResults: creates and populates proxies, writes the result groups as
/// tagged object references and supports one remote call.
/// </summary>
public class Zalsabex_Broker_Api_UnifiedSearchResults_Adapter : ITypeAdapter {
    /// <summary>
    /// Every proxy built by Create and every PutObject call in Serialize use this same context.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_UnifiedSearchResults_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// A new proxy is built on each call. Nothing here looks up or reuses an earlier proxy for the
    /// same oid.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_UnifiedSearchResults_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // The cast throws InvalidCastException when obj is not this type's proxy. The proxy
        // advances pos as it reads, so the caller's position moves past the consumed bytes.
        Eldelin_Broker_Api_UnifiedSearchResults_Proxy x = (Eldelin_Broker_Api_UnifiedSearchResults_Proxy)obj;
        x.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Every object field is passed false as PutObject's third argument. Tags 1 to 23 are object
    /// references sent only when non-null. IsClassical is sent only when true, and
    /// SearchResultState only when its int value is non-zero. Tag 0 closes the list.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        // A non-UnifiedSearchResults argument fails here with InvalidCastException before anything
        // is written to the stream.
        global::Zalsabex.Broker.Api.UnifiedSearchResults x = (global::Zalsabex.Broker.Api.UnifiedSearchResults) obj;
        // Fields go out in ascending tag order from 1 to 26. The tag numbers identify fields on
        // the wire, so renumbering or reusing one breaks compatibility with the other side.
        if (x.TopPerformer != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(x.TopPerformer, stream, false);
        }
        if (x.TopComposer != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(x.TopComposer, stream, false);
        }
        if (x.TopAlbum != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(x.TopAlbum, stream, false);
        }
        if (x.TopTrack != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(x.TopTrack, stream, false);
        }
        if (x.TopWork != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(x.TopWork, stream, false);
        }
        if (x.TopLibraryPerformer != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(x.TopLibraryPerformer, stream, false);
        }
        if (x.TopLibraryComposer != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(x.TopLibraryComposer, stream, false);
        }
        if (x.TopLibraryAlbum != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(x.TopLibraryAlbum, stream, false);
        }
        if (x.TopLibraryTrack != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(x.TopLibraryTrack, stream, false);
        }
        if (x.TopLibraryWork != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(x.TopLibraryWork, stream, false);
        }
        if (x.TopSearchResults != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(x.TopSearchResults, stream, false);
        }
        if (x.Performers != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(x.Performers, stream, false);
        }
        if (x.Composers != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(x.Composers, stream, false);
        }
        if (x.Albums != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(x.Albums, stream, false);
        }
        if (x.Tracks != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(x.Tracks, stream, false);
        }
        if (x.ZenvenexSongs != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(x.ZenvenexSongs, stream, false);
        }
        if (x.ZenvenexVenues != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(x.ZenvenexVenues, stream, false);
        }
        if (x.Works != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(x.Works, stream, false);
        }
        if (x.Playlists != null) {
            RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(x.Playlists, stream, false);
        }
        if (x.Labels != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(x.Labels, stream, false);
        }
        if (x.Genres != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(x.Genres, stream, false);
        }
        if (x.Tags != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(x.Tags, stream, false);
        }
        if (x.Channels != null) {
            RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(x.Channels, stream, false);
        }
        // Only true is written. A reader therefore sees false and a missing tag 24 as the same
        // thing.
        if (x.IsClassical != default(bool)) {
            RemotingUtils.WriteFlexInt(24, stream);
            RemotingUtils.WriteBoolean(x.IsClassical, stream);
        }
        // The enum is compared and written as an int. A SearchResultState whose value is 0
        // produces no bytes, so a missing tag 25 stands for 0.
        if ((int)x.SearchResultState != (int)0) {
            RemotingUtils.WriteFlexInt(25, stream);
            RemotingUtils.WriteInteger((int)x.SearchResultState, stream);
        }
        // SearchPageEvent is also an object reference, sent under tag 26 after the two value
        // fields.
        if (x.SearchPageEvent != null) {
            RemotingUtils.WriteFlexInt(26, stream);
            _cx.PutObject(x.SearchPageEvent, stream, false);
        }
        // Tag 0 marks the end of the field list. For that reason no field may be given tag 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Neither Bind nor Unbind does anything for this type.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Method 804 disposes the local instance through IDisposable and returns nothing through
    /// cb_result. The cast throws InvalidCastException if the type does not implement IDisposable.
    /// Any other id throws MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // The cast runs before the switch. A wrong object type therefore fails with
        // InvalidCastException even when the method id is unknown.
        global::Zalsabex.Broker.Api.UnifiedSearchResults x = (global::Zalsabex.Broker.Api.UnifiedSearchResults) obj;
        switch (methodid) {
        case 804:
            ((global::System.IDisposable)x).Dispose();
            // The call returns without invoking cb_result.
            return;
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
