/*
 * Serializes five broker API types for a remoting channel and dispatches incoming method calls on
 * the two of them that expose methods. Each adapter implements ITypeAdapter over a shared
 * IRemotingContext. Create builds a client-side proxy for an object id, and Populate passes a
 * received buffer to that proxy. Serialize writes the object as a tagged field stream, and Call
 * decodes arguments from a request buffer and invokes the real object. Serialize writes each field
 * as a flex-int tag followed by its value, skips fields at their default, and ends with tag 0.
 * Call replies asynchronously through cb_result with either an encoded payload or the failing
 * result.
 */
using System;
using System.IO;

using Base;
using Messaging;

using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker.Remoting;
using Profile = Zalsabex.Broker.Api.Profile;
	
/// <summary>
/// Adapter for AlbumBrowserFilterInfo, which carries only data, so Call accepts no method ids and
/// Bind and Unbind do nothing.
/// </summary>
public class Eldelin_Broker_Api_AlbumBrowserFilterInfo_Adapter : ITypeAdapter {
    /// <summary>
    /// Context shared by every method here: Create passes it to new proxies, and Serialize uses it
    /// to write nested objects.
    /// </summary>
    private readonly IRemotingContext _cx;    
	
    public Eldelin_Broker_Api_AlbumBrowserFilterInfo_Adapter( IRemotingContext cx ) 
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a fresh proxy tied to this context and the given object id, without looking up any
    /// existing instance for that id.
    /// </summary>
    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy( _cx, oid );
    }

    /// <summary>
    /// The cast throws InvalidCastException if obj is not this adapter's proxy type. The proxy
    /// reads from r starting at pos and advances pos past what it consumed, so the caller's
    /// position stays in step.
    /// </summary>
    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
        Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy ce = (Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy)obj;
        ce.Populate(props, initial, r, ref pos );
    }

    /// <summary>
    /// Tags 1 to 21 identify the fields, and any field left at its default is not written. For
    /// example, a filter with IsInLibrary true, IsPlayedCount 3, Genres set and everything else
    /// default is written as tag 1 with true, tag 4 with 3, tag 13 with the Genres object, then 0.
    /// </summary>
    public void Serialize( object obj, Stream stream ) {
        AlbumBrowserFilterInfo ce = (AlbumBrowserFilterInfo)obj;
        // A boolean is written only when true, so the value on the wire is always true and an
        // absent tag 1 means false.
        if( ce.IsInLibrary ) {
            RemotingUtils.WriteFlexInt( (int)1, stream );
            RemotingUtils.WriteBoolean( (bool)ce.IsInLibrary, stream );
        }
        // Counts are skipped only when exactly zero. Negative counts are written like positive
        // ones.
        if( ce.IsInLibraryCount != 0) {
            RemotingUtils.WriteFlexInt( (int)2, stream );
            RemotingUtils.WriteInteger( (int)ce.IsInLibraryCount, stream );
        }
        if( ce.IsNotInLibraryCount != 0) {
            RemotingUtils.WriteFlexInt( (int)3, stream );
            RemotingUtils.WriteInteger( (int)ce.IsNotInLibraryCount, stream );
        }
        if( ce.IsPlayedCount != 0) {
            RemotingUtils.WriteFlexInt( (int)4, stream );
            RemotingUtils.WriteInteger( (int)ce.IsPlayedCount, stream );
        }
        if( ce.IsNotPlayedCount != 0) {
            RemotingUtils.WriteFlexInt( (int)5, stream );
            RemotingUtils.WriteInteger( (int)ce.IsNotPlayedCount, stream );
        }
        if( ce.IsFavoriteCount != 0) {
            RemotingUtils.WriteFlexInt( (int)6, stream );
            RemotingUtils.WriteInteger( (int)ce.IsFavoriteCount, stream );
        }
        if( ce.IsNotFavoriteCount != 0) {
            RemotingUtils.WriteFlexInt( (int)7, stream );
            RemotingUtils.WriteInteger( (int)ce.IsNotFavoriteCount, stream );
        }
        if( ce.IsLiveCount != 0) {
            RemotingUtils.WriteFlexInt( (int)8, stream );
            RemotingUtils.WriteInteger( (int)ce.IsLiveCount, stream );
        }
        if( ce.IsNotLiveCount != 0) {
            RemotingUtils.WriteFlexInt( (int)9, stream );
            RemotingUtils.WriteInteger( (int)ce.IsNotLiveCount, stream );
        }
        // Reference-typed fields are skipped when null and otherwise written by the context's
        // PutObject, which lets lists and nested objects use their own encoding.
        if( ce.Qualities != null ) {
            RemotingUtils.WriteFlexInt( (int)10, stream );
            _cx.PutObject( ce.Qualities, stream, false );
        }
        if( ce.Sources != null ) {
            RemotingUtils.WriteFlexInt( (int)11, stream );
            _cx.PutObject( ce.Sources, stream, false );
        }
        if( ce.Groups != null ) {
            RemotingUtils.WriteFlexInt( (int)12, stream );
            _cx.PutObject( ce.Groups, stream, false );
        }
        if( ce.Genres != null ) {
            RemotingUtils.WriteFlexInt( (int)13, stream );
            _cx.PutObject( ce.Genres, stream, false );
        }
        if( ce.GenreObjects != null ) {
            RemotingUtils.WriteFlexInt( (int)14, stream );
            _cx.PutObject( ce.GenreObjects, stream, false );
        }
        if( ce.Roles != null ) {
            RemotingUtils.WriteFlexInt( (int)15, stream );
            _cx.PutObject( ce.Roles, stream, false );
        }
        if( ce.Labels != null ) {
            RemotingUtils.WriteFlexInt( (int)16, stream );
            _cx.PutObject( ce.Labels, stream, false );
        }
        if( ce.Composers != null ) {
            RemotingUtils.WriteFlexInt( (int)17, stream );
            _cx.PutObject( ce.Composers, stream, false );
        }
        if( ce.Conductors != null ) {
            RemotingUtils.WriteFlexInt( (int)18, stream );
            _cx.PutObject( ce.Conductors, stream, false );
        }
        if( ce.Producers != null ) {
            RemotingUtils.WriteFlexInt( (int)19, stream );
            _cx.PutObject( ce.Producers, stream, false );
        }
        if( ce.Ensembles != null ) {
            RemotingUtils.WriteFlexInt( (int)20, stream );
            _cx.PutObject( ce.Ensembles, stream, false );
        }
        if( ce.Performers != null ) {
            RemotingUtils.WriteFlexInt( (int)21, stream );
            _cx.PutObject( ce.Performers, stream, false );
        }
        // Tag 0 ends the field list. Field tags start at 1, so a reader can tell the terminator
        // apart from any field.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj ) {
    }

    public void Unbind( object obj ) {
    }

    /// <summary>
    /// The cast runs before the switch, so an object of the wrong type raises InvalidCastException
    /// rather than the unknown-method error.
    /// </summary>
    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
        AlbumBrowserFilterInfo ce = ( AlbumBrowserFilterInfo )obj;

        // With no cases, every method id reaches the default branch and throws
        // MissingMethodException carrying the id.
        switch( methodid ) {
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
            }
        }
    }
}


/// <summary>
/// Adapter for WorkBrowserItem, a data-only type with four tagged fields and no callable methods.
/// </summary>
public class Eldelin_Broker_Api_WorkBrowserItem_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;    
	
    public Eldelin_Broker_Api_WorkBrowserItem_Adapter( IRemotingContext cx ) 
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_WorkBrowserItem_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
        Eldelin_Broker_Api_WorkBrowserItem_Proxy ce = (Eldelin_Broker_Api_WorkBrowserItem_Proxy)obj;
        ce.Populate(props, initial, r, ref pos );
    }

    /// <summary>
    /// Writes up to four tagged fields followed by the 0 terminator. For example, an item with Work
    /// null, IsLoaded false, LoadState Unloaded and SortKey null is written as the single tag 0.
    /// </summary>
    public void Serialize( object obj, Stream stream ) {
        WorkBrowserItem ce = (WorkBrowserItem)obj;
        if( ce.Work != null ) {
            RemotingUtils.WriteFlexInt( (int)1, stream );
            _cx.PutObject( ce.Work, stream, false );
        }
        // As with the other booleans, tag 2 appears only when IsLoaded is true.
        if( ce.IsLoaded ) {
            RemotingUtils.WriteFlexInt( (int)2, stream );
            RemotingUtils.WriteBoolean( (bool)ce.IsLoaded, stream );
        }
        // LoadState is sent as its int value only when it differs from Unloaded, so Unloaded is
        // the value the reader must fall back to.
        if( ce.LoadState != BrowserItemLoadState.Unloaded) {
            RemotingUtils.WriteFlexInt( (int)3, stream );
            RemotingUtils.WriteInteger( (int)ce.LoadState, stream );
        }
        // Only null is skipped here, so an empty SortKey is still written under tag 4.
        if( ce.SortKey != null ) {
            RemotingUtils.WriteFlexInt( (int)4, stream );
            RemotingUtils.WriteString( ce.SortKey, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj ) {
    }

    public void Unbind( object obj ) {
    }

    /// <summary>
    /// No method ids are accepted, so every call ends in MissingMethodException.
    /// </summary>
    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
        WorkBrowserItem ce = ( WorkBrowserItem )obj;

        switch( methodid ) {
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
            }
        }
    }
}


/// <summary>
/// Adapter for WorkBrowserFilterInfo. Tag numbers are specific to each type: tag 4 here is
/// IsFavoriteCount, while in AlbumBrowserFilterInfo tag 4 is IsPlayedCount.
/// </summary>
public class Eldelin_Broker_Api_WorkBrowserFilterInfo_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;    
	
    public Eldelin_Broker_Api_WorkBrowserFilterInfo_Adapter( IRemotingContext cx ) 
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
        Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy ce = (Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy)obj;
        ce.Populate(props, initial, r, ref pos );
    }

    /// <summary>
    /// Tags 1 to 5 hold the library and favorite flag and counts, tags 6 to 9 hold the four nested
    /// collections, and tag 0 closes the stream.
    /// </summary>
    public void Serialize( object obj, Stream stream ) {
        WorkBrowserFilterInfo ce = (WorkBrowserFilterInfo)obj;
        if( ce.IsInLibrary ) {
            RemotingUtils.WriteFlexInt( (int)1, stream );
            RemotingUtils.WriteBoolean( (bool)ce.IsInLibrary, stream );
        }
        if( ce.IsInLibraryCount != 0) {
            RemotingUtils.WriteFlexInt( (int)2, stream );
            RemotingUtils.WriteInteger( (int)ce.IsInLibraryCount, stream );
        }
        if( ce.IsNotInLibraryCount != 0) {
            RemotingUtils.WriteFlexInt( (int)3, stream );
            RemotingUtils.WriteInteger( (int)ce.IsNotInLibraryCount, stream );
        }
        if( ce.IsFavoriteCount != 0) {
            RemotingUtils.WriteFlexInt( (int)4, stream );
            RemotingUtils.WriteInteger( (int)ce.IsFavoriteCount, stream );
        }
        if( ce.IsNotFavoriteCount != 0) {
            RemotingUtils.WriteFlexInt( (int)5, stream );
            RemotingUtils.WriteInteger( (int)ce.IsNotFavoriteCount, stream );
        }
        // The four collections are skipped when null and otherwise written through PutObject in
        // tag order 6 to 9.
        if( ce.Periods != null ) {
            RemotingUtils.WriteFlexInt( (int)6, stream );
            _cx.PutObject( ce.Periods, stream, false );
        }
        if( ce.Instrumentations != null ) {
            RemotingUtils.WriteFlexInt( (int)7, stream );
            _cx.PutObject( ce.Instrumentations, stream, false );
        }
        if( ce.Forms != null ) {
            RemotingUtils.WriteFlexInt( (int)8, stream );
            _cx.PutObject( ce.Forms, stream, false );
        }
        if( ce.CatalogNumberingSystems != null ) {
            RemotingUtils.WriteFlexInt( (int)9, stream );
            _cx.PutObject( ce.CatalogNumberingSystems, stream, false );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj ) {
    }

    public void Unbind( object obj ) {
    }

    /// <summary>
    /// No method ids are accepted here, so every call throws MissingMethodException.
    /// </summary>
    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
        WorkBrowserFilterInfo ce = ( WorkBrowserFilterInfo )obj;

        switch( methodid ) {
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
            }
        }
    }
}


/// <summary>
/// Adapter for ImageShare, which carries one data field and is the only adapter besides Sharing
/// that accepts method calls (1125 to 1132).
/// </summary>
public class Eldelin_Broker_Api_ImageShare_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;    
	
    public Eldelin_Broker_Api_ImageShare_Adapter( IRemotingContext cx ) 
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_ImageShare_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
        Eldelin_Broker_Api_ImageShare_Proxy ce = (Eldelin_Broker_Api_ImageShare_Proxy)obj;
        ce.Populate(props, initial, r, ref pos );
    }

    /// <summary>
    /// Image is the only serialized field, written under tag 1 when not null and followed by the 0
    /// terminator.
    /// </summary>
    public void Serialize( object obj, Stream stream ) {
        ImageShare ce = (ImageShare)obj;
        if( ce.Image != null ) {
            RemotingUtils.WriteFlexInt( (int)1, stream );
            _cx.PutObject( ce.Image, stream, false );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj ) {
    }

    public void Unbind( object obj ) {
    }

    /// <summary>
    /// Each case reads its arguments from r in the order the caller wrote them, advancing pos, then
    /// invokes the method on ce. Ids without a case throw MissingMethodException.
    /// </summary>
    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
        ImageShare ce = ( ImageShare )obj;

        switch( methodid ) {
            // Reads one parameters object through the context. On success the reply is an empty
            // byte payload, because the method returns no value. On failure the Base.Result itself
            // is wrapped so the error reaches the caller.
            case 1125 : {
                GenerateTrackImageParameters p0;
                p0 = ( GenerateTrackImageParameters )_cx.GetObject( r, ref pos );
                // This callback may run after Call has returned. It is the only point where the
                // reply for this id is sent.
                ce.GenerateTrackImage( p0, ( Base.Result result ) => {
                    if( result.IsSuccess ) {
                        cb_result(new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else {
                        cb_result(new Result<byte[]>(result ) );
                    }
                } );
                break;
            }
            case 1126 : {
                // Same pattern as 1125, with album image parameters: one object argument and an
                // empty payload on success.
                GenerateAlbumImageParameters p0;
                p0 = ( GenerateAlbumImageParameters )_cx.GetObject( r, ref pos );
                ce.GenerateAlbumImage( p0, ( Base.Result result ) => {
                    if( result.IsSuccess ) {
                        cb_result(new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else {
                        cb_result(new Result<byte[]>(result ) );
                    }
                } );
                break;
            }
            case 1127 : {
                // Same pattern again, with artist image parameters.
                GenerateArtistImageParameters p0;
                p0 = ( GenerateArtistImageParameters )_cx.GetObject( r, ref pos );
                ce.GenerateArtistImage( p0, ( Base.Result result ) => {
                    if( result.IsSuccess ) {
                        cb_result(new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else {
                        cb_result(new Result<byte[]>(result ) );
                    }
                } );
                break;
            }
            // Profile here resolves through the using alias to Zalsabex.Broker.Api.Profile. Cases
            // 1128, 1129 and 1130 read the same single Profile argument and differ only in which
            // send method they call.
            case 1128 : {
                Profile p0;
                p0 = ( Profile )_cx.GetObject( r, ref pos );
                ce.SendToFacebook( p0, ( Base.Result result ) => {
                    if( result.IsSuccess ) {
                        cb_result(new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else {
                        cb_result(new Result<byte[]>(result ) );
                    }
                } );
                break;
            }
            // Reads a Profile and replies with an empty payload on success, like 1128.
            case 1129 : {
                Profile p0;
                p0 = ( Profile )_cx.GetObject( r, ref pos );
                ce.SendToTwitter( p0, ( Base.Result result ) => {
                    if( result.IsSuccess ) {
                        cb_result(new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else {
                        cb_result(new Result<byte[]>(result ) );
                    }
                } );
                break;
            }
            // Reads a Profile and replies with an empty payload on success, like 1128 and 1129.
            case 1130 : {
                Profile p0;
                p0 = ( Profile )_cx.GetObject( r, ref pos );
                ce.SendToImgur( p0, ( Base.Result result ) => {
                    if( result.IsSuccess ) {
                        cb_result(new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                    }
                    else {
                        cb_result(new Result<byte[]>(result ) );
                    }
                } );
                break;
            }
            // NotifyShared takes no callback, so this case reads its Profile argument, calls the
            // method and passes nothing to cb_result.
            case 1131 : {
                Profile p0;
                p0 = ( Profile )_cx.GetObject( r, ref pos );
                ce.NotifyShared( p0 );
                break;
            }
            // Destroy reads no arguments from r and, like 1131, does not invoke cb_result.
            case 1132 : {
                ce.Destroy(  );
                break;
            }
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
            }
        }
    }
}

/// <summary>
/// Adapter for Sharing, which serializes one boolean field and serves share-link methods 1120 to
/// 1124.
/// </summary>
public class Eldelin_Broker_Api_Sharing_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;    
	
    public Eldelin_Broker_Api_Sharing_Adapter( IRemotingContext cx ) 
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_Sharing_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
        Eldelin_Broker_Api_Sharing_Proxy ce = (Eldelin_Broker_Api_Sharing_Proxy)obj;
        ce.Populate(props, initial, r, ref pos );
    }

    /// <summary>
    /// Tag 1 carries SupportsLinkSharing only when it is true. A false value produces just the 0
    /// terminator.
    /// </summary>
    public void Serialize( object obj, Stream stream ) {
        Sharing ce = (Sharing)obj;
        if( ce.SupportsLinkSharing ) {
            RemotingUtils.WriteFlexInt( (int)1, stream );
            RemotingUtils.WriteBoolean( (bool)ce.SupportsLinkSharing, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj ) {
    }

    public void Unbind( object obj ) {
    }

    /// <summary>
    /// Cases 1120 to 1122 all call GetShareLink. The id decides how the second argument is read and
    /// typed, and so which overload is chosen.
    /// </summary>
    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
        Sharing ce = ( Sharing )obj;

        switch( methodid ) {
            // The Sooid is read with its own reader before the object argument. Swapping these
            // reads would misalign pos for everything after them.
            case 1120 : {
                Sooid p0;
                p0 = ( Sooid )RemotingUtils.ReadSooid( r, ref pos );
                AlbumBase p1;
                p1 = ( AlbumBase )_cx.GetObject( r, ref pos );
                // The overload is picked at compile time from the static type of p1, AlbumBase in
                // this case.
                ce.GetShareLink( p0, p1, ( Base.Result<string> result ) => {
                    if( result.IsSuccess ) {
                        // On success the string is encoded into a fresh MemoryStream, and ToArray
                        // copies its contents into the reply before the stream is disposed.
                        using( MemoryStream stream = new MemoryStream(  ) ) {
                            	    RemotingUtils.WriteString( result.Value, stream );
                            cb_result(new Result<byte[]>( stream.ToArray(  ) ) );
                        }
                    }
                    else {
                        // The cast converts the generic Result<string> to the non-generic Result,
                        // which is the form used to send a failure reply.
                        cb_result(new Result<byte[]>((Result) result ) );
                    }
                } );
                break;
            }
            // Same as 1120, but p1 is read as TrackBase, which selects the track overload.
            case 1121 : {
                Sooid p0;
                p0 = ( Sooid )RemotingUtils.ReadSooid( r, ref pos );
                TrackBase p1;
                p1 = ( TrackBase )_cx.GetObject( r, ref pos );
                ce.GetShareLink( p0, p1, ( Base.Result<string> result ) => {
                    if( result.IsSuccess ) {
                        using( MemoryStream stream = new MemoryStream(  ) ) {
                            	    RemotingUtils.WriteString( result.Value, stream );
                            cb_result(new Result<byte[]>( stream.ToArray(  ) ) );
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>((Result) result ) );
                    }
                } );
                break;
            }
            // Same as 1120, but p1 is read as PerformerBase, which selects the performer overload.
            case 1122 : {
                Sooid p0;
                p0 = ( Sooid )RemotingUtils.ReadSooid( r, ref pos );
                PerformerBase p1;
                p1 = ( PerformerBase )_cx.GetObject( r, ref pos );
                ce.GetShareLink( p0, p1, ( Base.Result<string> result ) => {
                    if( result.IsSuccess ) {
                        using( MemoryStream stream = new MemoryStream(  ) ) {
                            	    RemotingUtils.WriteString( result.Value, stream );
                            cb_result(new Result<byte[]>( stream.ToArray(  ) ) );
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>((Result) result ) );
                    }
                } );
                break;
            }
            // Reads a Sooid followed by two strings, in that order. The success reply is the
            // TranslateShareLinkResponse written through PutObject, not a plain string.
            case 1123 : {
                Sooid p0;
                p0 = ( Sooid )RemotingUtils.ReadSooid( r, ref pos );
                string p1;
                p1 = ( string )RemotingUtils.ReadString( r, ref pos );
                string p2;
                p2 = ( string )RemotingUtils.ReadString( r, ref pos );
                // Strings read here are passed to TranslateShareLink unchanged.
                ce.TranslateShareLink( p0, p1, p2, ( Base.Result<TranslateShareLinkResponse> result ) => {
                    if( result.IsSuccess ) {
                        using( MemoryStream stream = new MemoryStream(  ) ) {
                            	    _cx.PutObject( result.Value, stream, false);
                            cb_result(new Result<byte[]>( stream.ToArray(  ) ) );
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>((Result) result ) );
                    }
                } );
                break;
            }
            // Returns a new ImageShare; the client reaches it through
            // Eldelin_Broker_Api_ImageShare_Adapter, which serves methods 1125 to 1132.
            case 1124 : {
                ImageShareParameters p0;
                p0 = ( ImageShareParameters )_cx.GetObject( r, ref pos );
                // The new ImageShare is written through PutObject, so the client receives it in
                // the context's object encoding rather than as a raw value.
                ce.NewImageShare( p0, ( Base.Result<ImageShare> result ) => {
                    if( result.IsSuccess ) {
                        using( MemoryStream stream = new MemoryStream(  ) ) {
                            	    _cx.PutObject( result.Value, stream, false);
                            cb_result(new Result<byte[]>( stream.ToArray(  ) ) );
                        }
                    }
                    else {
                        cb_result(new Result<byte[]>((Result) result ) );
                    }
                } );
                break;
            }
            // Ids outside 1120 to 1124 throw MissingMethodException. This includes the ImageShare
            // ids, which are served only by that type's adapter.
            default: {
                throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid );
            }
        }
    }
}
