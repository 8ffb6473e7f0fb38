/*
 * Bridges broker-side objects and the remoting layer: one `ITypeAdapter` per remoted type turns
 * live objects into tagged byte streams, rebuilds or refreshes objects from incoming bytes,
 * forwards events, and dispatches numbered method calls. Every adapter holds the
 * `IRemotingContext` it was built with and uses it for nested objects, so object graphs are
 * written through `_cx.PutObject` and read through `_cx.GetObject`. `Serialize` writes each
 * non-default property as a flex-int tag followed by its value and ends with a 0 tag, and the
 * `Populate` loops read that same shape back. The Broker adapter also subscribes to its object's
 * alert event between `Bind` and `Unbind` and forwards each alert through the context.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

/// <summary>
/// Adapter for `Broker`, the only type here with an event and an asynchronous call. Incoming broker
/// objects are represented by proxies, outgoing ones are written field by field.
/// </summary>
public class Eldelin_Broker_Api_Broker_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared remoting context; every nested object, event notification and proxy created by this
    /// adapter goes through it.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Broker_Adapter( IRemotingContext cx ) { _cx = cx; }

    /// <summary>
    /// The object id is handed to the proxy so later `Populate` and calls can be tied back to the
    /// remote object.
    /// </summary>
    public Object Create( Int64 oid )
    {
        return new Zalsabex_Broker_Api_Broker_Proxy( _cx, oid );
    }

    /// <summary>
    /// Reading is delegated entirely to the proxy, which consumes bytes from `r` starting at `pos`
    /// and advances `pos` past what it read.
    /// </summary>
    public void Populate( PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos )
    {
        Zalsabex_Broker_Api_Broker_Proxy h = (Zalsabex_Broker_Api_Broker_Proxy) obj;
        h.Populate( props, initial, r, ref pos );
    }

    /// <summary>
    /// Each property is written as a flex-int tag then its value, and is skipped entirely when it
    /// holds its default (null, false or an empty `Guid`). A broker whose only set property is
    /// `Name` = "x" produces tag 13, the string "x", then the 0 terminator. Tag numbers are part of
    /// the wire format, so renumbering or reusing one changes which property the receiving side
    /// fills.
    /// </summary>
    public void Serialize( Object obj, Stream stream )
    {
        Broker h = (Broker) obj;
        // Object-valued properties are written through the context rather than inline, so the
        // context decides how the nested object is encoded.
        if( h.Settings != null ) {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( h.Settings, stream );
        }
        // Booleans are sent only when true; a receiver that sees no tag 2 keeps the default false.
        if( h.IsZalsabexEssentials != false ) {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteBoolean( h.IsZalsabexEssentials, stream );
        }
        // An all-zero `Guid` is treated as unset and omitted.
        if( h.MachineId != default(Guid) ) {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteGuid( h.MachineId, stream );
        }
        if( h.Platform != null ) {
            RemotingUtils.WriteFlexInt( 4, stream );
            RemotingUtils.WriteString( h.Platform, stream );
        }
        if( h.Is64Bit != false ) {
            RemotingUtils.WriteFlexInt( 5, stream );
            RemotingUtils.WriteBoolean( h.Is64Bit, stream );
        }
        if( h.BrokerId != default(Guid) ) {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteGuid( h.BrokerId, stream );
        }
        if( h.FirmwareDisplayVersion != null ) {
            RemotingUtils.WriteFlexInt( 7, stream );
            RemotingUtils.WriteString( h.FirmwareDisplayVersion, stream );
        }
        if( h.ZalsabexOSDisplayVersion != null ) {
            RemotingUtils.WriteFlexInt( 8, stream );
            RemotingUtils.WriteString( h.ZalsabexOSDisplayVersion, stream );
        }
        if( h.VendorSoftwareDisplayVersion != null ) {
            RemotingUtils.WriteFlexInt( 9, stream );
            RemotingUtils.WriteString( h.VendorSoftwareDisplayVersion, stream );
        }
        if( h.HardwareSerialNumber != null ) {
            RemotingUtils.WriteFlexInt( 10, stream );
            RemotingUtils.WriteString( h.HardwareSerialNumber, stream );
        }
        if( h.HardwareVendor != null ) {
            RemotingUtils.WriteFlexInt( 11, stream );
            RemotingUtils.WriteString( h.HardwareVendor, stream );
        }
        if( h.HardwareModel != null ) {
            RemotingUtils.WriteFlexInt( 12, stream );
            RemotingUtils.WriteString( h.HardwareModel, stream );
        }
        if( h.Name != null ) {
            RemotingUtils.WriteFlexInt( 13, stream );
            RemotingUtils.WriteString( h.Name, stream );
        }
        if( h.IsMissingCodecs != false ) {
            RemotingUtils.WriteFlexInt( 14, stream );
            RemotingUtils.WriteBoolean( h.IsMissingCodecs, stream );
        }
        if( h.NetworkStatus != null ) {
            RemotingUtils.WriteFlexInt( 15, stream );
            _cx.PutObject( h.NetworkStatus, stream );
        }
        if( h.Locations != null ) {
            RemotingUtils.WriteFlexInt( 16, stream );
            _cx.PutObject( h.Locations, stream );
        }
        if( h.Transport != null ) {
            RemotingUtils.WriteFlexInt( 17, stream );
            _cx.PutObject( h.Transport, stream );
        }
        if( h.Mobile != null ) {
            RemotingUtils.WriteFlexInt( 18, stream );
            _cx.PutObject( h.Mobile, stream );
        }
        if( h.Library != null ) {
            RemotingUtils.WriteFlexInt( 19, stream );
            _cx.PutObject( h.Library, stream );
        }
        if( h.Images != null ) {
            RemotingUtils.WriteFlexInt( 20, stream );
            _cx.PutObject( h.Images, stream );
        }
        if( h.Accounts != null ) {
            RemotingUtils.WriteFlexInt( 21, stream );
            _cx.PutObject( h.Accounts, stream );
        }
        if( h.Tidal != null ) {
            RemotingUtils.WriteFlexInt( 22, stream );
            _cx.PutObject( h.Tidal, stream );
        }
        if( h.Qobuz != null ) {
            RemotingUtils.WriteFlexInt( 23, stream );
            _cx.PutObject( h.Qobuz, stream );
        }
        if( h.KKBox != null ) {
            RemotingUtils.WriteFlexInt( 24, stream );
            _cx.PutObject( h.KKBox, stream );
        }
        if( h.Zenvenex != null ) {
            RemotingUtils.WriteFlexInt( 25, stream );
            _cx.PutObject( h.Zenvenex, stream );
        }
        if( h.Dropbox != null ) {
            RemotingUtils.WriteFlexInt( 26, stream );
            _cx.PutObject( h.Dropbox, stream );
        }
        if( h.Radio != null ) {
            RemotingUtils.WriteFlexInt( 27, stream );
            _cx.PutObject( h.Radio, stream );
        }
        if( h.RemoteImport != null ) {
            RemotingUtils.WriteFlexInt( 28, stream );
            _cx.PutObject( h.RemoteImport, stream );
        }
        if( h.Metadata != null ) {
            RemotingUtils.WriteFlexInt( 29, stream );
            _cx.PutObject( h.Metadata, stream );
        }
        if( h.Songkick != null ) {
            RemotingUtils.WriteFlexInt( 30, stream );
            _cx.PutObject( h.Songkick, stream );
        }
        if( h.BackgroundWork != null ) {
            RemotingUtils.WriteFlexInt( 31, stream );
            _cx.PutObject( h.BackgroundWork, stream );
        }
        if( h.LoadStatus != null ) {
            RemotingUtils.WriteFlexInt( 32, stream );
            _cx.PutObject( h.LoadStatus, stream );
        }
        if( h.ClientData != null ) {
            RemotingUtils.WriteFlexInt( 33, stream );
            _cx.PutObject( h.ClientData, stream );
        }
        if( h.Backups != null ) {
            RemotingUtils.WriteFlexInt( 34, stream );
            _cx.PutObject( h.Backups, stream );
        }
        if( h.FileBrowser != null ) {
            RemotingUtils.WriteFlexInt( 35, stream );
            _cx.PutObject( h.FileBrowser, stream );
        }
        if( h.Messaging != null ) {
            RemotingUtils.WriteFlexInt( 36, stream );
            _cx.PutObject( h.Messaging, stream );
        }
        if( h.Sharing != null ) {
            RemotingUtils.WriteFlexInt( 37, stream );
            _cx.PutObject( h.Sharing, stream );
        }
        if( h.ZalsabexApi != null ) {
            RemotingUtils.WriteFlexInt( 38, stream );
            _cx.PutObject( h.ZalsabexApi, stream );
        }
        if( h.Updates != null ) {
            RemotingUtils.WriteFlexInt( 39, stream );
            _cx.PutObject( h.Updates, stream );
        }
        // `AppType` is compared against a null cast to its own type and, when present, written as
        // a nested object through the context.
        if( h.AppType != (AppType) null ) {
            RemotingUtils.WriteFlexInt( 40, stream );
            _cx.PutObject( h.AppType, stream );
        }
        if( h.RemoteLocalTimeZoneSupported != false ) {
            RemotingUtils.WriteFlexInt( 41, stream );
            RemotingUtils.WriteBoolean( h.RemoteLocalTimeZoneSupported, stream );
        }
        // Tag 42 uses the optional date-time writer, since this property may be null.
        if( h.RemoteLocalDateTime != null ) {
            RemotingUtils.WriteFlexInt( 42, stream );
            RemotingUtils.WriteOptionalDateTime( h.RemoteLocalDateTime, stream );
        }
        // The 0 tag ends the property list; a reader loops until it sees it, so it must be written
        // even when no property was written.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    /// <summary>
    /// Subscribes this adapter's handler so alerts raised by the broker reach the remote side; it
    /// should be paired with `Unbind` on the same adapter instance.
    /// </summary>
    public void Bind( Object obj )
    {
        Broker impl = (Broker) obj;
        impl.AlertIssued += ev_AlertIssued;
    }
    /// <summary>
    /// Removes the same instance-method handler added in `Bind`; the removal matches only if it is
    /// the same adapter instance that subscribed.
    /// </summary>
    public void Unbind( Object obj )
    {
        Broker impl = (Broker) obj;
        impl.AlertIssued -= ev_AlertIssued;
    }

    /// <summary>
    /// Runs on each alert the bound broker raises: the alert is written as a nested object and sent
    /// as event id 4 for the broker in `arg1`.
    /// </summary>
    public void ev_AlertIssued( Broker arg1, Alert arg2 )
    {
        // The alert is encoded into a memory buffer first because `NotifyEvent` takes a byte
        // array, not a stream.
        using( MemoryStream stream = new MemoryStream() ) {
            _cx.PutObject( arg2, stream );
            _cx.NotifyEvent( arg1, 4, stream.ToArray() );
        }
    }

    /// <summary>
    /// Dispatches a numbered method on the broker. Arguments are read from `r` at `pos` in the
    /// order the caller wrote them, and each read advances `pos`.
    /// </summary>
    public void Call( Object obj, Int32 methodid, Byte[] r, ref Int32 pos, ResultCallback<Byte[]> cb_result )
    {
        Broker impl = (Broker) obj;
        switch( methodid ) {
        case 3: {
            impl.Relaunch();
            break;
        }
        case 4: {
            impl.Exit();
            break;
        }
        case 5: {
            // The alert argument is a nested object, so it is decoded through the context.
            Alert arg1 = (Alert) _cx.GetObject( r, ref pos );
            impl.Alert( arg1 );
            break;
        }
        case 6: {
            // `NetworkPing` completes later: on success the caller gets an empty byte payload, on
            // failure the failing result is passed on in a `Result<byte[]>`.
            impl.NetworkPing( (result) => {
                if( result.IsSuccess ) {
                    cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                } else {
                    cb_result( new Result<byte[]>( result ) );
                }
            } );
            break;
        }
        case 7: {
            impl.GCCollect();
            break;
        }
        case 8: {
            // The time-zone string must be read before the double, matching the order the caller
            // encoded them; swapping the reads would misread both.
            String arg1 = RemotingUtils.ReadString( r, ref pos );
            Double arg2 = RemotingUtils.ReadDouble( r, ref pos );
            impl.SetRemoteLocalTimeZone( arg1, arg2 );
            break;
        }
        // Any id not listed above is rejected with the remoting library's
        // `MissingMethodException`, which the `using` alias selects over the `System` one.
        default:
        throw new MissingMethodException( "unknown method id: " + methodid );
        }
    }

}

/// <summary>
/// Adapter for `ClientData`: one nested data property on the wire and two string-keyed methods.
/// </summary>
public class Eldelin_Broker_Api_ClientData_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ClientData_Adapter( IRemotingContext cx ) { _cx = cx; }

    public Object Create( Int64 oid )
    {
        return new Eldelin_Broker_Api_ClientData_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos )
    {
        Eldelin_Broker_Api_ClientData_Proxy h = (Eldelin_Broker_Api_ClientData_Proxy) obj;
        h.Populate( props, initial, r, ref pos );
    }

    public void Serialize( Object obj, Stream stream )
    {
        ClientData h = (ClientData) obj;
        if( h.Data != null ) {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( h.Data, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    /// <summary>
    /// `ClientData` raises no events here, so binding and unbinding do nothing.
    /// </summary>
    public void Bind( Object obj )
    {
    }
    public void Unbind( Object obj )
    {
    }

    /// <summary>
    /// Method 1 reads two strings in order and passes them to `Put`, while method 2 reads a single
    /// string and passes it to `Delete`; any other id throws.
    /// </summary>
    public void Call( Object obj, Int32 methodid, Byte[] r, ref Int32 pos, ResultCallback<Byte[]> cb_result )
    {
        ClientData impl = (ClientData) obj;
        switch( methodid ) {
        case 1: {
            String arg1 = RemotingUtils.ReadString( r, ref pos );
            String arg2 = RemotingUtils.ReadString( r, ref pos );
            impl.Put( arg1, arg2 );
            break;
        }
        case 2: {
            String arg1 = RemotingUtils.ReadString( r, ref pos );
            impl.Delete( arg1 );
            break;
        }
        default:
        throw new MissingMethodException( "unknown method id: " + methodid );
        }
    }

}

/// <summary>
/// Adapter for `LoadStatus`, a set of boolean flags with no callable methods.
/// </summary>
public class Eldelin_Broker_Api_LoadStatus_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LoadStatus_Adapter( IRemotingContext cx ) { _cx = cx; }

    public Object Create( Int64 oid )
    {
        return new Eldelin_Broker_Api_LoadStatus_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos )
    {
        Eldelin_Broker_Api_LoadStatus_Proxy h = (Eldelin_Broker_Api_LoadStatus_Proxy) obj;
        h.Populate( props, initial, r, ref pos );
    }

    /// <summary>
    /// All nine properties are booleans, so only flags that are true are written; an all-false
    /// status serializes as a lone 0 tag.
    /// </summary>
    public void Serialize( Object obj, Stream stream )
    {
        LoadStatus h = (LoadStatus) obj;
        if( h.IsStartup != false ) {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteBoolean( h.IsStartup, stream );
        }
        if( h.IsTransportLoading != false ) {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteBoolean( h.IsTransportLoading, stream );
        }
        if( h.IsLibraryLoading != false ) {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( h.IsLibraryLoading, stream );
        }
        if( h.IsLibraryCleaningDatabase != false ) {
            RemotingUtils.WriteFlexInt( 4, stream );
            RemotingUtils.WriteBoolean( h.IsLibraryCleaningDatabase, stream );
        }
        if( h.IsLibraryUpgradingDatabase != false ) {
            RemotingUtils.WriteFlexInt( 5, stream );
            RemotingUtils.WriteBoolean( h.IsLibraryUpgradingDatabase, stream );
        }
        if( h.IsLibraryLoadFailed != false ) {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteBoolean( h.IsLibraryLoadFailed, stream );
        }
        if( h.IsLibraryLoadIncompatible != false ) {
            RemotingUtils.WriteFlexInt( 7, stream );
            RemotingUtils.WriteBoolean( h.IsLibraryLoadIncompatible, stream );
        }
        if( h.IsBackupInProgress != false ) {
            RemotingUtils.WriteFlexInt( 8, stream );
            RemotingUtils.WriteBoolean( h.IsBackupInProgress, stream );
        }
        if( h.IsDatabaseCorrupt != false ) {
            RemotingUtils.WriteFlexInt( 9, stream );
            RemotingUtils.WriteBoolean( h.IsDatabaseCorrupt, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( Object obj )
    {
    }
    public void Unbind( Object obj )
    {
    }

    /// <summary>
    /// `LoadStatus` exposes no methods, so every method id ends in `MissingMethodException`.
    /// </summary>
    public void Call( Object obj, Int32 methodid, Byte[] r, ref Int32 pos, ResultCallback<Byte[]> cb_result )
    {
        LoadStatus impl = (LoadStatus) obj;
        switch( methodid ) {
        default:
        throw new MissingMethodException( "unknown method id: " + methodid );
        }
    }

}

/// <summary>
/// Adapter for `NetworkStatus`, carrying a single boolean and no methods.
/// </summary>
public class Eldelin_Broker_Api_NetworkStatus_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_NetworkStatus_Adapter( IRemotingContext cx ) { _cx = cx; }

    public Object Create( Int64 oid )
    {
        return new Eldelin_Broker_Api_NetworkStatus_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos )
    {
        Eldelin_Broker_Api_NetworkStatus_Proxy h = (Eldelin_Broker_Api_NetworkStatus_Proxy) obj;
        h.Populate( props, initial, r, ref pos );
    }

    public void Serialize( Object obj, Stream stream )
    {
        NetworkStatus h = (NetworkStatus) obj;
        // The connected flag is written under tag 1 only when true, so a disconnected status is
        // just the terminator.
        if( h.IsInternetConnected != false ) {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteBoolean( h.IsInternetConnected, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( Object obj )
    {
    }
    public void Unbind( Object obj )
    {
    }

    public void Call( Object obj, Int32 methodid, Byte[] r, ref Int32 pos, ResultCallback<Byte[]> cb_result )
    {
        NetworkStatus impl = (NetworkStatus) obj;
        switch( methodid ) {
        default:
        throw new MissingMethodException( "unknown method id: " + methodid );
        }
    }

}

/// <summary>
/// Adapter for `HistogramItem&lt;PerformerLite&gt;`, a plain value type read and written in place
/// instead of through a proxy; the AlbumLite and BrowserGenre adapters below follow the same
/// pattern.
/// </summary>
public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerLite___Adapter( IRemotingContext cx ) { _cx = cx; }

    /// <summary>
    /// The id is ignored: each incoming item becomes a fresh local object whose fields are then
    /// filled by `Populate`.
    /// </summary>
    public Object Create( Int64 oid )
    {
        return new HistogramItem<PerformerLite>();
    }

    /// <summary>
    /// Reads tag/value pairs until a 0 tag. Fields with no tag in the stream keep their current
    /// values, which on a fresh object from `Create` are the defaults.
    /// </summary>
    public void Populate( PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos )
    {
        HistogramItem<PerformerLite> h = (HistogramItem<PerformerLite>) obj;
        int flex;
        // Each iteration reads one tag and then exactly one value, so `pos` stays aligned with the
        // next tag.
        while( ( flex = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 ) {
            // The wire tag is an index into `props`, and the mapping's `LocalId` decides which
            // field is set, so the sender's numbering does not need to match the local one.
            PropertyMapping p = props[ flex ];
            switch( p.LocalId ) {
            case 1:
                h.Value = (PerformerLite) _cx.GetObject( r, ref pos );
                break;
            case 2:
                h.Count = RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 3:
                h.IsPriority = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            // Unknown properties are skipped using the mapping's own length rules, so newer
            // senders can add fields without breaking this reader.
            default:
                p.Skip( r, ref pos );
                break;
            }
        }
    }

    /// <summary>
    /// Writes the same tagged shape the `Populate` loop reads. For an item with no value, a count
    /// of 5 and priority set, it writes tag 2, integer 5, tag 3, true, then 0; the null value and
    /// any zero count are left out.
    /// </summary>
    public void Serialize( Object obj, Stream stream )
    {
        HistogramItem<PerformerLite> h = (HistogramItem<PerformerLite>) obj;
        if( h.Value != null ) {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( h.Value, stream );
        }
        if( h.Count != 0 ) {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteInteger( h.Count, stream );
        }
        if( h.IsPriority != false ) {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( h.IsPriority, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( Object obj )
    {
    }
    public void Unbind( Object obj )
    {
    }

    /// <summary>
    /// Histogram items have no methods; instead of throwing, the caller is told through the
    /// callback that the call is not supported.
    /// </summary>
    public void Call( Object obj, Int32 methodid, Byte[] args, ref Int32 pos, ResultCallback<Byte[]> cb_result )
    {
        cb_result( Base.Status.NotSupported );
    }

}

/// <summary>
/// Same layout and tags as the PerformerLite adapter, with the value decoded and cast as
/// `AlbumLite`.
/// </summary>
public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumLite___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumLite___Adapter( IRemotingContext cx ) { _cx = cx; }

    public Object Create( Int64 oid )
    {
        return new HistogramItem<AlbumLite>();
    }

    public void Populate( PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos )
    {
        HistogramItem<AlbumLite> h = (HistogramItem<AlbumLite>) obj;
        int flex;
        while( ( flex = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 ) {
            PropertyMapping p = props[ flex ];
            switch( p.LocalId ) {
            case 1:
                h.Value = (AlbumLite) _cx.GetObject( r, ref pos );
                break;
            case 2:
                h.Count = RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 3:
                h.IsPriority = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            default:
                p.Skip( r, ref pos );
                break;
            }
        }
    }

    public void Serialize( Object obj, Stream stream )
    {
        HistogramItem<AlbumLite> h = (HistogramItem<AlbumLite>) obj;
        if( h.Value != null ) {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( h.Value, stream );
        }
        if( h.Count != 0 ) {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteInteger( h.Count, stream );
        }
        if( h.IsPriority != false ) {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( h.IsPriority, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( Object obj )
    {
    }
    public void Unbind( Object obj )
    {
    }

    public void Call( Object obj, Int32 methodid, Byte[] args, ref Int32 pos, ResultCallback<Byte[]> cb_result )
    {
        cb_result( Base.Status.NotSupported );
    }

}

/// <summary>
/// Same layout and tags as the PerformerLite adapter, with the value decoded and cast as
/// `BrowserGenre`.
/// </summary>
public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_BrowserGenre___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_BrowserGenre___Adapter( IRemotingContext cx ) { _cx = cx; }

    public Object Create( Int64 oid )
    {
        return new HistogramItem<BrowserGenre>();
    }

    /// <summary>
    /// Tags map through `props` to local ids 1 to 3, and anything else is skipped, as in the other
    /// histogram adapters.
    /// </summary>
    public void Populate( PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos )
    {
        HistogramItem<BrowserGenre> h = (HistogramItem<BrowserGenre>) obj;
        int flex;
        while( ( flex = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 ) {
            PropertyMapping p = props[ flex ];
            switch( p.LocalId ) {
            case 1:
                h.Value = (BrowserGenre) _cx.GetObject( r, ref pos );
                break;
            case 2:
                h.Count = RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 3:
                h.IsPriority = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            default:
                p.Skip( r, ref pos );
                break;
            }
        }
    }

    public void Serialize( Object obj, Stream stream )
    {
        HistogramItem<BrowserGenre> h = (HistogramItem<BrowserGenre>) obj;
        if( h.Value != null ) {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( h.Value, stream );
        }
        if( h.Count != 0 ) {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteInteger( h.Count, stream );
        }
        if( h.IsPriority != false ) {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( h.IsPriority, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( Object obj )
    {
    }
    public void Unbind( Object obj )
    {
    }

    public void Call( Object obj, Int32 methodid, Byte[] args, ref Int32 pos, ResultCallback<Byte[]> cb_result )
    {
        cb_result( Base.Status.NotSupported );
    }

}
