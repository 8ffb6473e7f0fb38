/*
 * Four remoting adapters connect object types to a shared IRemotingContext. Each adapter's Create
 * makes a proxy for an object id, and its Populate hands incoming bytes to that proxy. Serialize
 * writes a server object's set properties as numbered fields and ends with a 0 terminator. Call
 * turns a numeric method id into a call on the server object. Asynchronous calls reply through
 * cb_result, passing a failed Result along unchanged. Only the Broker adapter uses Bind and
 * Unbind, where it attaches and detaches an alert handler whose events are sent out through the
 * context.
 */
using System;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

#pragma warning disable 108

/// <summary>
/// Remoting adapter for ZalsabexApiAuthorization. It makes proxies, fills them from incoming bytes,
/// writes server objects out, and routes method ids to calls.
/// </summary>
public class Zalsabex_Broker_Api_ZalsabexApiAuthorization_Adapter : ITypeAdapter
{
    /// <summary>
    /// Context shared by every member: Create passes it to each new proxy, and Serialize uses it to
    /// write nested objects.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_ZalsabexApiAuthorization_Adapter( IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// No bytes are read here, so the proxy starts with only the context and the object id until
    /// Populate is called on it.
    /// </summary>
    public object Create (long oid) 
    {
        return new Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy (_cx, oid);
    }

    /// <summary>
    /// The cast requires obj to be the proxy type that Create returns; passing the server object
    /// itself throws InvalidCastException. The proxy reads from r starting at pos, and pos is
    /// passed by ref so the caller's cursor moves past the bytes it consumed.
    /// </summary>
    public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy) obj;
        h.Populate( props, initial, r, ref pos);
    }
    
    /// <summary>
    /// Each present property is written as a flex-int tag from 1 to 10 followed by its value. Null
    /// references are skipped, so the receiver cannot tell a null property from one that was never
    /// sent. For example, if only DisplayName is "x", the output is tag 2, the string "x", then tag
    /// 0.
    /// </summary>
    public void Serialize (object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.ZalsabexApiAuthorization) obj;
        if (h.ExtensionId != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.ExtensionId, stream); }
        if (h.DisplayName != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.DisplayName, stream); }
        if (h.DisplayVersion != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.DisplayVersion, stream); }
        if (h.Publisher != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.Publisher, stream); }
        if (h.Email != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.Email, stream); }
        if (h.Website != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.Website, stream); }
        // Nested objects are not written inline as strings; the context's PutObject encodes them.
        if (h.Services != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (7, stream); _cx.PutObject (h.Services, stream, false); }
        if (h.LastIPAddress != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (8, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.LastIPAddress, stream); }
        // A LastConnected equal to default(DateTime), which is DateTime.MinValue, is left out, so
        // that exact instant is never transmitted.
        if (h.LastConnected != default(DateTime)) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (9, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteDateTime (h.LastConnected, stream); }
        if (h.Extension != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (10, stream); _cx.PutObject (h.Extension, stream, false); }
        // Tag 0 marks the end of the record, which is why property tags start at 1; it must be
        // written after every property.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }

    /// <summary>
    /// This type has no events to attach, so Bind and Unbind do nothing.
    /// </summary>
    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }
    
    /// <summary>
    /// Here obj is the real server object, not a proxy, and r with pos holds any argument bytes.
    /// The only id handled, 18, takes no arguments and reads nothing from r. Any other id throws
    /// this library's MissingMethodException rather than the System one.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.ZalsabexApiAuthorization) obj;
        switch (methodid) {
        // On success the reply is the shared empty byte array, because the call has no return
        // value. On failure the error Result is wrapped as a Result<byte[]>.
        case 18: h.Deauthorize(new ResultCallback((Result result) => { if (result.IsSuccess) cb_result(new Result<byte[]> (RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]> (result)); })); break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter with two object-valued properties and no callable methods.
/// </summary>
public class Zalsabex_Broker_Api_ZalsabexApi_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_ZalsabexApi_Adapter( IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create (long oid) 
    {
        return new Eldelin_Broker_Api_ZalsabexApi_Proxy (_cx, oid);
    }

    public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_ZalsabexApi_Proxy) obj;
        h.Populate( props, initial, r, ref pos);
    }
    
    public void Serialize (object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.ZalsabexApi) obj;
        // Tag 1 is Extensions and tag 2 is Authorizations; both are skipped when null and written
        // through the context.
        if (h.Extensions != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream); _cx.PutObject (h.Extensions, stream, false); }
        if (h.Authorizations != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream); _cx.PutObject (h.Authorizations, stream, false); }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }

    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }
    
    /// <summary>
    /// The switch has only a default branch, so every method id throws MissingMethodException.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.ZalsabexApi) obj;
        switch (methodid) {
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// The largest adapter: it writes 41 tagged properties and is the only one that forwards an event.
/// </summary>
public class Zalsabex_Broker_Api_Broker_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Broker_Adapter( IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create (long oid) 
    {
        return new Zalsabex_Broker_Api_Broker_Proxy (_cx, oid);
    }

    public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Zalsabex_Broker_Api_Broker_Proxy) obj;
        h.Populate( props, initial, r, ref pos);
    }
    
    /// <summary>
    /// Value-type fields follow the same skip-when-default rule as references: a Guid is skipped
    /// when it is Guid.Empty, a bool only when it is false, and the nullable date only when it has
    /// no value. The receiver must read a missing tag as that default.
    /// </summary>
    public void Serialize (object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.Broker) obj;
        if (h.Settings != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream); _cx.PutObject (h.Settings, stream, false); }
        if (h.MachineId != default(Guid)) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid (h.MachineId, stream); }
        if (h.Platform != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.Platform, stream); }
        // Is64Bit is written only when true, so the value written after tag 4 is always true, and
        // a false value is never sent.
        if (h.Is64Bit) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean (h.Is64Bit, stream); }
        if (h.BrokerId != default(Guid)) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid (h.BrokerId, stream); }
        if (h.FirmwareDisplayVersion != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.FirmwareDisplayVersion, stream); }
        if (h.ZalsabexOSDisplayVersion != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (7, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.ZalsabexOSDisplayVersion, stream); }
        if (h.VendorSoftwareDisplayVersion != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (8, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.VendorSoftwareDisplayVersion, stream); }
        if (h.HardwareSerialNumber != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (9, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.HardwareSerialNumber, stream); }
        if (h.HardwareVendor != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (10, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.HardwareVendor, stream); }
        if (h.HardwareModel != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (11, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.HardwareModel, stream); }
        if (h.Name != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (12, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString (h.Name, stream); }
        if (h.IsMissingCodecs) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (13, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean (h.IsMissingCodecs, stream); }
        if (h.NetworkStatus != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (14, stream); _cx.PutObject (h.NetworkStatus, stream, false); }
        if (h.Locations != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (15, stream); _cx.PutObject (h.Locations, stream, false); }
        if (h.Transport != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (16, stream); _cx.PutObject (h.Transport, stream, false); }
        if (h.Mobile != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (17, stream); _cx.PutObject (h.Mobile, stream, false); }
        if (h.Library != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (18, stream); _cx.PutObject (h.Library, stream, false); }
        if (h.Images != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (19, stream); _cx.PutObject (h.Images, stream, false); }
        if (h.Accounts != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (20, stream); _cx.PutObject (h.Accounts, stream, false); }
        if (h.Tidal != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (21, stream); _cx.PutObject (h.Tidal, stream, false); }
        if (h.Qobuz != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (22, stream); _cx.PutObject (h.Qobuz, stream, false); }
        if (h.KKBox != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (23, stream); _cx.PutObject (h.KKBox, stream, false); }
        if (h.Zenvenex != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (24, stream); _cx.PutObject (h.Zenvenex, stream, false); }
        if (h.Dropbox != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (25, stream); _cx.PutObject (h.Dropbox, stream, false); }
        if (h.Radio != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (26, stream); _cx.PutObject (h.Radio, stream, false); }
        if (h.RemoteImport != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (27, stream); _cx.PutObject (h.RemoteImport, stream, false); }
        if (h.Metadata != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (28, stream); _cx.PutObject (h.Metadata, stream, false); }
        if (h.Songkick != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (29, stream); _cx.PutObject (h.Songkick, stream, false); }
        if (h.BackgroundWork != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (30, stream); _cx.PutObject (h.BackgroundWork, stream, false); }
        if (h.LoadStatus != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (31, stream); _cx.PutObject (h.LoadStatus, stream, false); }
        if (h.ClientData != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (32, stream); _cx.PutObject (h.ClientData, stream, false); }
        if (h.Backups != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (33, stream); _cx.PutObject (h.Backups, stream, false); }
        if (h.FileBrowser != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (34, stream); _cx.PutObject (h.FileBrowser, stream, false); }
        if (h.Messaging != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (35, stream); _cx.PutObject (h.Messaging, stream, false); }
        if (h.Sharing != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (36, stream); _cx.PutObject (h.Sharing, stream, false); }
        if (h.ZalsabexApi != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (37, stream); _cx.PutObject (h.ZalsabexApi, stream, false); }
        if (h.Updates != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (38, stream); _cx.PutObject (h.Updates, stream, false); }
        if (h.AppType != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (39, stream); _cx.PutObject (h.AppType, stream, false); }
        if (h.RemoteLocalTimeZoneSupported) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (40, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean (h.RemoteLocalTimeZoneSupported, stream); }
        // HasValue is checked first, so WriteOptionalDateTime only ever receives a non-null value
        // here.
        if (h.RemoteLocalDateTime.HasValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (41, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime (h.RemoteLocalDateTime, stream); }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }

    /// <summary>
    /// The handler is an instance method, so Unbind removes it only when it is called on this same
    /// adapter instance with the same Broker object.
    /// </summary>
    public void Bind (object obj)
    {
        var h = (Zalsabex.Broker.Api.Broker) obj;
        h.AlertIssued += ev_AlertIssued;
    }

    public void Unbind (object obj)
    {
        var h = (Zalsabex.Broker.Api.Broker) obj;
        h.AlertIssued -= ev_AlertIssued;
    }
        
    /// <summary>
    /// The work is handed to the context's DispatchEvent rather than done inline. Each alert is
    /// encoded into its own MemoryStream and sent as event number 4 for the broker that raised it.
    /// </summary>
    public void ev_AlertIssued (Zalsabex.Broker.Api.Broker arg1, Zalsabex.Broker.Api.Alert arg2)
    {
        _cx.DispatchEvent (() => {
                using (var stream = new MemoryStream()) {
                    _cx.PutObject (arg2, stream, false);
                    _cx.NotifyEvent (arg1, 4, stream.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Arguments are read from r in the order each case lists, advancing pos each time, so the
    /// sender must write them in exactly that order and with the same types.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.Broker) obj;
        switch (methodid) {
        // Cases 3, 4, 7, 9, 10 to 13, 15 and 16 call the method without passing a callback and do
        // not call cb_result here.
        case 3: h.Relaunch(); break;
        case 4: h.Exit(); break;
        case 5: h.AcceptSqliteMigration(new ResultCallback((Result result) => { if (result.IsSuccess) cb_result(new Result<byte[]> (RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]> (result)); })); break;
        case 6: h.DeclineSqliteMigration(new ResultCallback((Result result) => { if (result.IsSuccess) cb_result(new Result<byte[]> (RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]> (result)); })); break;
        // The argument is decoded by the context's GetObject and cast to Alert, so a different
        // object type throws InvalidCastException.
        case 7: var arg7 = (Zalsabex.Broker.Api.Alert) _cx.GetObject (r, ref pos); h.Alert(arg7); break;
        case 8: h.NetworkPing(new ResultCallback((Result result) => { if (result.IsSuccess) cb_result(new Result<byte[]> (RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]> (result)); })); break;
        case 9: h.GCCollect(); break;
        // A string is read first and then a double; swapping them in the sender would misread both
        // values.
        case 10: var arg10 = RemotingUtils.ReadString (r, ref pos); var arg11 = RemotingUtils.ReadDouble (r, ref pos); h.SetRemoteLocalTimeZone(arg10, arg11); break;
        // One Sooid is read first, followed by two strings.
        case 11: var arg12 = RemotingUtils.ReadSooid (r, ref pos); var arg13 = RemotingUtils.ReadString (r, ref pos); var arg14 = RemotingUtils.ReadString (r, ref pos); h.SetPlaybackReferrer(arg12, arg13, arg14); break;
        case 12: var arg15 = RemotingUtils.ReadSooid (r, ref pos); var arg16 = RemotingUtils.ReadString (r, ref pos); h.SetPlaySource(arg15, arg16); break;
        case 13: h.GetActiveAnalyticsContextIds(); break;
        // A successful reply is a length-prefixed block holding the count and then each string.
        // For example, ["a","b"] becomes the prefix, 2, "a", "b", and then EndLengthPrefix
        // completes the prefix. A failure is passed on as it is.
        case 14: h.GetAnalyticsContextIdsAsync(new ResultCallback<System.Collections.Generic.IList<string>>((Result<System.Collections.Generic.IList<string>> result) => { if (result.IsSuccess) { using (var stream = new MemoryStream()) { var beginPos = RemotingUtils.BeginLengthPrefix(stream); RemotingUtils.WriteInteger (result.Value.Count, stream); foreach (var sp in result.Value) RemotingUtils.WriteString (sp, stream); RemotingUtils.EndLengthPrefix (stream, beginPos); cb_result(new Result<byte[]> (stream.ToArray())); } } else cb_result(new Result<byte[]> (result)); })); break;
        case 15: h.OpenDesktopAppContext(); break;
        case 16: var arg17 = RemotingUtils.ReadString (r, ref pos); h.SetLibraryActionSource(arg17); break;
        // The first integer is read and discarded; only the second integer is used as the element
        // count, and that many longs follow. For example, the values (prefix) 2, 10, 20 give the
        // list [10, 20]. A count of zero or less leaves the list empty. The reply has the same
        // layout as case 14.
        case 17: RemotingUtils.ReadInteger (r, ref pos); var arg18 = new System.Collections.Generic.List<long>(); int arg18_len = RemotingUtils.ReadInteger (r, ref pos); for (int i = 0; i < arg18_len; i++) { long sh = RemotingUtils.ReadLong (r, ref pos); arg18.Add(sh); } h.ResolveTinySooidsAsync(arg18, new ResultCallback<System.Collections.Generic.IList<string>>((Result<System.Collections.Generic.IList<string>> result) => { if (result.IsSuccess) { using (var stream = new MemoryStream()) { var beginPos = RemotingUtils.BeginLengthPrefix(stream); RemotingUtils.WriteInteger (result.Value.Count, stream); foreach (var sp in result.Value) RemotingUtils.WriteString (sp, stream); RemotingUtils.EndLengthPrefix (stream, beginPos); cb_result(new Result<byte[]> (stream.ToArray())); } } else cb_result(new Result<byte[]> (result)); })); break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
}


/// <summary>
/// Adapter for a type with one object-valued Data property and two methods that each take string
/// arguments.
/// </summary>
public class Zalsabex_Broker_Api_ClientData_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_ClientData_Adapter( IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create (long oid) 
    {
        return new Eldelin_Broker_Api_ClientData_Proxy (_cx, oid);
    }

    public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_ClientData_Proxy) obj;
        h.Populate( props, initial, r, ref pos);
    }
    
    public void Serialize (object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.ClientData) obj;
        // Data is the only property; it is written as tag 1 through the context when it is not
        // null.
        if (h.Data != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream); _cx.PutObject (h.Data, stream, false); }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }

    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }
    
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.ClientData) obj;
        switch (methodid) {
        // Two strings are read in order and passed to Put as its two arguments; no reply is sent
        // through cb_result.
        case 1: var arg1 = RemotingUtils.ReadString (r, ref pos); var arg2 = RemotingUtils.ReadString (r, ref pos); h.Put(arg1, arg2); break;
        // One string is read and passed to Delete, again without calling cb_result.
        case 2: var arg3 = RemotingUtils.ReadString (r, ref pos); h.Delete(arg3); break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
}
