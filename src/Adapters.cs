/*
 * Implements one remoting type adapter per broker API type, so a remoting context can create
 * proxies, fill them from incoming bytes, serialize local objects, forward their events and run
 * calls on them. Serialize writes a tagged stream: for each property that is not null or default,
 * a flex-int field number and then the value, ending with a 0 tag. Call reads the arguments from
 * the request buffer in a fixed order and advances the shared position. When the target method has
 * a callback, Call turns its result into bytes and passes them to cb_result. Bind and Unbind
 * attach and detach event forwarding; most adapters have no events and leave both empty.
 */
#pragma warning disable RS1035
using Base;
using Zalsabex.Broker.Remoting;
using System.IO;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for Locations, the only adapter here with events, list-valued fields and storage calls
/// that return serialized objects.
/// </summary>
public class Zalsabex_Broker_Api_Locations_Adapter : ITypeAdapter
{
    /// <summary>
    /// The remoting context shared by every member. It creates proxies, writes and reads nested
    /// objects, and dispatches and sends event notifications.
    /// </summary>
    private readonly IRemotingContext _cx;

    /// <summary>
    /// Stores the context only; no other setup happens, so the adapter holds no per-object state.
    /// </summary>
    public Zalsabex_Broker_Api_Locations_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a proxy for the remote object id. Later updates reach the proxy through Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex_Broker_Api_Locations_Proxy(_cx, oid);
    }

    /// <summary>
    /// Hands decoding to the proxy. The proxy reads from r starting at pos and moves pos past what
    /// it read, so the caller can go on parsing from the new position.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // Unchecked cast: passing an object from another adapter throws InvalidCastException here,
        // before anything is read.
        Zalsabex_Broker_Api_Locations_Proxy proxy = (Zalsabex_Broker_Api_Locations_Proxy) obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each property only when it differs from null or false. Example: if only
    /// ImportLocation is set, the stream holds tag 5, that object, then tag 0. A reader must treat
    /// any missing tag as null or false.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.Locations curObj = (Zalsabex.Broker.Api.Locations) obj;
        // Nested API objects go through the context rather than being written inline, so the
        // context decides how each one is encoded.
        if (curObj.Locations != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(curObj.Locations, stream, false);
        }
        if (curObj.ImportLocations != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(curObj.ImportLocations, stream, false);
        }
        // A false flag writes nothing at all, so the tag and value appear only for true.
        if (curObj.IsITunesSupported != default(bool))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(curObj.IsITunesSupported, stream);
        }
        if (curObj.ITunesDefaultLibraryPath != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(curObj.ITunesDefaultLibraryPath, stream);
        }
        if (curObj.ImportLocation != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(curObj.ImportLocation, stream, false);
        }
        if (curObj.DefaultIgnorePatterns != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            // The list block is wrapped between BeginLengthPrefix and EndLengthPrefix, using the
            // position that Begin returns. Inside it come the element count and then each element
            // in enumeration order. An empty list still writes its tag and a count of 0; only null
            // skips it.
            int blockpos6 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(curObj.DefaultIgnorePatterns.Count, stream);
            foreach (var value6 in curObj.DefaultIgnorePatterns)
            {
                RemotingUtils.WriteString(value6, stream);
            }
            // Must receive the same blockpos that Begin returned for this block. Mixing the
            // positions of blocks 6 and 7 would corrupt both blocks.
            RemotingUtils.EndLengthPrefix(stream, blockpos6);
        }
        if (curObj.StorageIssues != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            int blockpos7 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(curObj.StorageIssues.Count, stream);
            foreach (var value7 in curObj.StorageIssues)
            {
                _cx.PutObject(value7, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, blockpos7);
        }
        // The 0 tag ends the property list, so field numbers in this adapter start at 1 and never
        // use 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Subscribes this adapter's handlers so that changes to the live object go to remote peers.
    /// Each Bind must be paired with an Unbind on the same object. Binding twice adds the handlers
    /// twice, and every event is then sent twice.
    /// </summary>
    public void Bind(object obj)
    {
        Zalsabex.Broker.Api.Locations curObj = (Zalsabex.Broker.Api.Locations) obj;
        curObj.LocationAdded += ev_LocationAdded;
        curObj.LocationRemoved += ev_LocationRemoved;
    }

    /// <summary>
    /// Removes exactly the delegates Bind added. Without this call the object keeps a reference to
    /// the adapter and keeps sending notifications.
    /// </summary>
    public void Unbind(object obj)
    {
        Zalsabex.Broker.Api.Locations curObj = (Zalsabex.Broker.Api.Locations) obj;
        curObj.LocationAdded -= ev_LocationAdded;
        curObj.LocationRemoved -= ev_LocationRemoved;
    }

    /// <summary>
    /// Forwards a location addition as a notification carrying the serialized added location.
    /// </summary>
    public void ev_LocationAdded(Zalsabex.Broker.Api.Locations arg1, Zalsabex.Broker.Api.Location arg2)
    {
        // The body runs whenever the context invokes the action. arg2 is therefore serialized at
        // that time, not at the moment the event fires.
        _cx.DispatchEvent(() =>
        {
            using var notifystream0 = new MemoryStream();
            _cx.PutObject(arg2, notifystream0, false);
            // ToArray copies the bytes before the using declaration disposes the stream at the end
            // of the lambda. The constant 26 sets this notification apart from the removal one,
            // which uses 27.
            _cx.NotifyEvent(arg1, 26, notifystream0.ToArray());
        });
    }

    /// <summary>
    /// Same as the addition handler, but sends constant 27 for a removed location.
    /// </summary>
    public void ev_LocationRemoved(Zalsabex.Broker.Api.Locations arg1, Zalsabex.Broker.Api.Location arg2)
    {
        _cx.DispatchEvent(() =>
        {
            using var notifystream0 = new MemoryStream();
            _cx.PutObject(arg2, notifystream0, false);
            _cx.NotifyEvent(arg1, 27, notifystream0.ToArray());
        });
    }

    /// <summary>
    /// Runs the method chosen by methodid on the local object. Arguments are read from r in order
    /// starting at pos. Results, where the method gives one, are returned through cb_result,
    /// possibly after Call has returned.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Locations curObj = (Zalsabex.Broker.Api.Locations) obj;
        // Each case reads exactly its own arguments. Adding or reordering arguments needs the
        // caller to write them in the same order, or every later read would be off.
        switch (methodid)
        {
            // SetImportLocation has no callback, so cb_result is not invoked on this path.
            case 52:  // SetImportLocation
            {
                // The cast assumes the context decoded a Location. Another decoded type throws
                // InvalidCastException before the method runs.
                Zalsabex.Broker.Api.Location loc = (Zalsabex.Broker.Api.Location) _cx.GetObject(r, ref pos);
                curObj.SetImportLocation(loc);
                break;
            }
            case 53:  // GetStorage
            {
                Zalsabex.Broker.Api.FileSystemEntry path = (Zalsabex.Broker.Api.FileSystemEntry) _cx.GetObject(r, ref pos);
                // On success the result value goes through PutObject into a fresh buffer. On
                // failure only the failure is passed on.
                curObj.GetStorage(path, result =>
                {
                    if (result.IsSuccess)
                    {
                        using var writestream0 = new MemoryStream();
                        _cx.PutObject(result.Value, writestream0, false);
                        cb_result(new Result<byte[]>(writestream0.ToArray()));
                    }
                    else
                    {
                        // The typed result is cast to Result so a failure can be wrapped in
                        // Result<byte[]> without a value.
                        cb_result(new Result<byte[]>((Result) result));
                    }
                });
                break;
            }
            case 54:  // AddOrUpdateStorage
            {
                Zalsabex.Broker.Api.StorageCreate details = (Zalsabex.Broker.Api.StorageCreate) _cx.GetObject(r, ref pos);
                curObj.AddOrUpdateStorage(details, result =>
                {
                    if (result.IsSuccess)
                    {
                        using var writestream0 = new MemoryStream();
                        _cx.PutObject(result.Value, writestream0, false);
                        cb_result(new Result<byte[]>(writestream0.ToArray()));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>((Result) result));
                    }
                });
                break;
            }
            case 55:  // EditStorage
            {
                Zalsabex.Broker.Api.StorageEdit details = (Zalsabex.Broker.Api.StorageEdit) _cx.GetObject(r, ref pos);
                // EditStorage's callback yields no value, so success sends EmptyBytes and failure
                // passes the result as it is. RemoveStorage, DisableStorage, EnableStorage and
                // ForceScan below follow the same pattern.
                curObj.EditStorage(details, result =>
                {
                    if (result.IsSuccess)
                    {
                        // Success carries no payload, only the fact that the call finished.
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            case 56:  // RemoveStorage
            {
                Zalsabex.Broker.Api.Location loc = (Zalsabex.Broker.Api.Location) _cx.GetObject(r, ref pos);
                curObj.RemoveStorage(loc, result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            case 57:  // DisableStorage
            {
                Zalsabex.Broker.Api.Location loc = (Zalsabex.Broker.Api.Location) _cx.GetObject(r, ref pos);
                curObj.DisableStorage(loc, result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            case 58:  // EnableStorage
            {
                Zalsabex.Broker.Api.Location loc = (Zalsabex.Broker.Api.Location) _cx.GetObject(r, ref pos);
                curObj.EnableStorage(loc, result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            case 59:  // ForceScan
            {
                Zalsabex.Broker.Api.Location loc = (Zalsabex.Broker.Api.Location) _cx.GetObject(r, ref pos);
                curObj.ForceScan(loc, result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Any id not listed, including ids that belong to other adapters, throws instead of
            // being ignored.
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for Message: seven serialized fields, no events, and three actions without arguments or
/// results.
/// </summary>
public class Zalsabex_Broker_Api_Message_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Message_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // Proxy creation works like in the Locations adapter: context plus object id.
        return new Eldelin_Broker_Api_Message_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_Message_Proxy proxy = (Eldelin_Broker_Api_Message_Proxy) obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Field numbers 1 to 7 are written in order, each only if set, then the 0 terminator.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.Message curObj = (Zalsabex.Broker.Api.Message) obj;
        if (curObj.Templates != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(curObj.Templates, stream, false);
        }
        if (curObj.UserData != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(curObj.UserData, stream, false);
        }
        if (curObj.Tags != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(curObj.Tags, stream, false);
        }
        if (curObj.Rule != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(curObj.Rule, stream, false);
        }
        // Nullable date-times are written only when they have a value. The optional writer is
        // still used for the value itself.
        if (curObj.ExpiresAt != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalDateTime(curObj.ExpiresAt, stream);
        }
        if (curObj.CreatedAt != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalDateTime(curObj.CreatedAt, stream);
        }
        // Status is written as its integer value, and the enum's default (0) is left out. Example:
        // a status with underlying value 2 writes tag 7 and then integer 2.
        if (curObj.Status != default(Zalsabex.Broker.Api.MessageStatus))
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger((int) curObj.Status, stream);
        }
        // Terminator; see the Locations adapter.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Message has no forwarded events, so Bind and Unbind do nothing.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Each case calls a method with no arguments and no callback, so cb_result is never invoked
    /// for ids 49 to 51. Nothing is read from r, so pos is left unchanged.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Message curObj = (Zalsabex.Broker.Api.Message) obj;
        switch (methodid)
        {
            case 49:  // NotifySeen
            {
                curObj.NotifySeen();
                break;
            }
            case 50:  // NotifyEngaged
            {
                curObj.NotifyEngaged();
                break;
            }
            case 51:  // Dismiss
            {
                curObj.Dismiss();
                break;
            }
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for Messaging: one serialized field, Messages, plus device registration and message
/// retrieval calls.
/// </summary>
public class Zalsabex_Broker_Api_Messaging_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Messaging_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Messaging_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_Messaging_Proxy proxy = (Eldelin_Broker_Api_Messaging_Proxy) obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.Messaging curObj = (Zalsabex.Broker.Api.Messaging) obj;
        if (curObj.Messages != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(curObj.Messages, stream, false);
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
    /// Dispatches ids 47 and 48. Both report through cb_result with empty bytes on success.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Messaging curObj = (Zalsabex.Broker.Api.Messaging) obj;
        switch (methodid)
        {
            // Seven strings are read in a fixed order. Each ReadString moves pos forward, so the
            // caller must write udid, platform, os_version, message, action, image and style in
            // exactly this sequence.
            case 47:  // RegisterDevice
            {
                string udid = RemotingUtils.ReadString(r, ref pos);
                string platform = RemotingUtils.ReadString(r, ref pos);
                string os_version = RemotingUtils.ReadString(r, ref pos);
                string message = RemotingUtils.ReadString(r, ref pos);
                string action = RemotingUtils.ReadString(r, ref pos);
                string image = RemotingUtils.ReadString(r, ref pos);
                string style = RemotingUtils.ReadString(r, ref pos);
                curObj.RegisterDevice(udid, platform, os_version, message, action, image, style, result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // GetMessages takes no arguments. On success its callback is answered with EmptyBytes
            // only.
            case 48:  // GetMessages
            {
                curObj.GetMessages(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for Updates: eight status fields, a change log call that returns a string, and four
/// actions without results.
/// </summary>
public class Zalsabex_Broker_Api_Updates_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Updates_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Updates_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_Updates_Proxy proxy = (Eldelin_Broker_Api_Updates_Proxy) obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.Updates curObj = (Zalsabex.Broker.Api.Updates) obj;
        // Booleans 1, 2, 5 and 8 are written only when true. A freshly created Updates with all
        // flags false and no versions serializes as just the 0 tag.
        if (curObj.IsSupported != default(bool))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(curObj.IsSupported, stream);
        }
        if (curObj.WasJustUpdated != default(bool))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(curObj.WasJustUpdated, stream);
        }
        if (curObj.Status != default(Zalsabex.Broker.Api.UpdateStatus))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger((int) curObj.Status, stream);
        }
        // Progress is written only when it has a value. Absence of tag 4 means no progress, not
        // zero progress.
        if (curObj.Progress != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalInteger(curObj.Progress, stream);
        }
        if (curObj.HasChangeLog != default(bool))
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(curObj.HasChangeLog, stream);
        }
        if (curObj.CurrentVersion != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(curObj.CurrentVersion, stream, false);
        }
        if (curObj.AvailableVersion != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(curObj.AvailableVersion, stream, false);
        }
        if (curObj.IsDisabled != default(bool))
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(curObj.IsDisabled, stream);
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
    /// Id 42 answers through cb_result. Ids 43 to 46 call methods without callbacks, so no reply
    /// bytes are produced for them.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Updates curObj = (Zalsabex.Broker.Api.Updates) obj;
        switch (methodid)
        {
            // The change log string is written with WriteString into a fresh buffer, and those
            // bytes become the reply.
            case 42:  // GetChangeLog
            {
                curObj.GetChangeLog(result =>
                {
                    if (result.IsSuccess)
                    {
                        using var writestream2 = new MemoryStream();
                        RemotingUtils.WriteString(result.Value, writestream2);
                        cb_result(new Result<byte[]>(writestream2.ToArray()));
                    }
                    else
                    {
                        // Failure is reduced to Result, as in the Locations storage calls.
                        cb_result(new Result<byte[]>((Result) result));
                    }
                });
                break;
            }
            case 43:  // CheckForUpdates
            {
                curObj.CheckForUpdates();
                break;
            }
            case 44:  // DownloadAndInstall
            {
                curObj.DownloadAndInstall();
                break;
            }
            case 45:  // DownloadAndInstallAndRelaunch
            {
                curObj.DownloadAndInstallAndRelaunch();
                break;
            }
            case 46:  // Relaunch
            {
                curObj.Relaunch();
                break;
            }
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for ReIdentifyStatus: four progress fields and no callable methods.
/// </summary>
public class Zalsabex_Broker_Api_ReIdentifyStatus_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_ReIdentifyStatus_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ReIdentifyStatus_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ReIdentifyStatus_Proxy proxy = (Eldelin_Broker_Api_ReIdentifyStatus_Proxy) obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ReIdentifyStatus curObj = (Zalsabex.Broker.Api.ReIdentifyStatus) obj;
        // Counters are omitted when 0. Example: TotalItems 10 and CompletedItems 0 write only tag
        // 1 with 10 and then the 0 terminator.
        if (curObj.TotalItems != default(int))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(curObj.TotalItems, stream);
        }
        if (curObj.CompletedItems != default(int))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(curObj.CompletedItems, stream);
        }
        if (curObj.IsInitializing != default(bool))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(curObj.IsInitializing, stream);
        }
        if (curObj.IsWorking != default(bool))
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(curObj.IsWorking, stream);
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
    /// The switch has only a default case, so every method id throws MissingMethodException. An
    /// object of the wrong type still fails first at the cast.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ReIdentifyStatus curObj = (Zalsabex.Broker.Api.ReIdentifyStatus) obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for ReTagExtractStatus. Its fields and rules match the ReIdentifyStatus adapter exactly:
/// four fields, written only when non-zero or true, and no callable methods.
/// </summary>
public class Zalsabex_Broker_Api_ReTagExtractStatus_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_ReTagExtractStatus_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ReTagExtractStatus_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ReTagExtractStatus_Proxy proxy = (Eldelin_Broker_Api_ReTagExtractStatus_Proxy) obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Uses the same field numbers and omission rules as the ReIdentifyStatus adapter. A reader can
    /// decode both types with the same layout.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ReTagExtractStatus curObj = (Zalsabex.Broker.Api.ReTagExtractStatus) obj;
        if (curObj.TotalItems != default(int))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(curObj.TotalItems, stream);
        }
        if (curObj.CompletedItems != default(int))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(curObj.CompletedItems, stream);
        }
        if (curObj.IsInitializing != default(bool))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(curObj.IsInitializing, stream);
        }
        if (curObj.IsWorking != default(bool))
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(curObj.IsWorking, stream);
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
    /// Same as the ReIdentifyStatus adapter: every method id ends in MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ReTagExtractStatus curObj = (Zalsabex.Broker.Api.ReTagExtractStatus) obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
