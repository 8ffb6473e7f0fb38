/*
 * Adapters that let a remoting layer expose five broker API types. Each one creates client-side
 * proxies for an object id, passes incoming property data to those proxies, serializes a live
 * object's properties as tagged fields, and dispatches numbered method calls to the object.
 * Serialize writes each property that differs from its default as a flex-int tag followed by the
 * value, and ends with tag 0. Call reads arguments from a byte buffer at a shared position in a
 * fixed order and sends asynchronous results back through a byte-array callback. Only the
 * import-status adapter hooks an event, forwarding it through the context as event 13 between Bind
 * and Unbind.
 */
using Eldelin.Broker.Api;
/// <summary>
/// Adapter for ImportStatus objects: four-member serialization with tags 1 to 5, a single forwarded
/// event and no callable methods.
/// </summary>
public class Eldelin_Broker_Api_ImportStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Remoting context given to every proxy this adapter creates and used to push event
    /// notifications, so one adapter instance serves a single context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_ImportStatus_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        // Creates a fresh proxy bound to this adapter's context and the given object id; nothing
        // here caches or reuses proxies for a repeated id.
        return new Eldelin_Broker_Api_ImportStatus_Proxy(( Zalsabex.Broker.Remoting.IRemotingContext)this._cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ImportStatus_Proxy obj1 = (Eldelin_Broker_Api_ImportStatus_Proxy) obj;
        // Passes the property mappings, the initial flag and the buffer position straight to the
        // proxy, which advances pos past what it consumes; any other object type fails the cast
        // with InvalidCastException.
        obj1.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        // The cast requires the real ImportStatus object, not a proxy; serialization runs on the
        // side that owns the object.
        Zalsabex.Broker.Api.ImportStatus obj1 = (Zalsabex.Broker.Api.ImportStatus) obj;
        // A field is written only when it differs from its default, so zero counts add no bytes.
        // For example, ImportedItems 5, IdentifiedItems 0, TotalItems 8 and both flags false
        // produce tag 1, 5, tag 3, 8, tag 0.
        if(0 != obj1.ImportedItems)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.ImportedItems, ( System.IO.Stream)stream);
        }
        if(0 != obj1.IdentifiedItems)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.IdentifiedItems, ( System.IO.Stream)stream);
        }
        if(0 != obj1.TotalItems)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.TotalItems, ( System.IO.Stream)stream);
        }
        // IsInitializing and IsWorking are read through a cast to BackgroundStatus, and like the
        // counts they are written only when true.
        if(((Zalsabex.Broker.Api.BackgroundStatus)obj1).IsInitializing != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(((Zalsabex.Broker.Api.BackgroundStatus)obj1).IsInitializing, ( System.IO.Stream)stream);
        }
        if(((Zalsabex.Broker.Api.BackgroundStatus)obj1).IsWorking != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(((Zalsabex.Broker.Api.BackgroundStatus)obj1).IsWorking, ( System.IO.Stream)stream);
        }
        // Tag 0 ends the field list and is always written, even when every field was skipped, so
        // an all-default object serializes to just this terminator.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, ( System.IO.Stream)stream);
    }
    public void Bind( object obj)
    {
        var obj1 = (Zalsabex.Broker.Api.ImportStatus)obj;
        // Subscribes this adapter's handler to the object's event; calling Bind twice on the same
        // object adds a second subscription and each completion is then forwarded twice.
        obj1.ImportsCompleted += ev_ImportsCompleted;
    }
    public void Unbind( object obj)
    {
        var obj1 = (Zalsabex.Broker.Api.ImportStatus)obj;
        // Removes one subscription of this adapter's handler, so it must be called on the same
        // adapter instance that called Bind for the handler to match.
        obj1.ImportsCompleted -= ev_ImportsCompleted;
    }
    /// <summary>
    /// Event handler that turns an ImportsCompleted event into a remoting notification; the int
    /// argument is the only payload and the sender travels as the notified object.
    /// </summary>
    public void ev_ImportsCompleted( Zalsabex.Broker.Api.ImportStatus arg1,  int arg2)
    {
        using(var stream = new System.IO.MemoryStream())
        {
            // The payload is just the integer, serialized into a temporary stream whose bytes are
            // copied out with ToArray before the stream is disposed.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg2, ( System.IO.Stream)stream);
            // Event id 13 identifies ImportsCompleted to the receiving side, so it must stay in
            // step with whatever decodes these notifications.
            this._cx.NotifyEvent(( object)arg1, 13, ( byte[])stream.ToArray());
        }
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ImportStatus obj1 = (Zalsabex.Broker.Api.ImportStatus) obj;
        int mc = methodid;
        // With only a default branch, every method id on this type throws MissingMethodException.
        switch(mc)
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Adapter for BackgroundOperation objects: four serialized fields, no event hooks and no callable
/// methods.
/// </summary>
public class Eldelin_Broker_Api_BackgroundOperation_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_BackgroundOperation_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_BackgroundOperation_Proxy(( Zalsabex.Broker.Remoting.IRemotingContext)this._cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_BackgroundOperation_Proxy obj1 = (Eldelin_Broker_Api_BackgroundOperation_Proxy) obj;
        obj1.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.BackgroundOperation obj1 = (Zalsabex.Broker.Api.BackgroundOperation) obj;
        // A null KeyName is skipped, but an empty string is non-null and is still written under
        // tag 1.
        if(null != (object)(obj1.KeyName))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(obj1.KeyName, ( System.IO.Stream)stream);
        }
        // The cast to object makes this a null test both for reference types and for nullable
        // values, because a Nullable without a value boxes to null; a present value of 0 is
        // therefore still written.
        if(null != (object)obj1.CompletedItems)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(obj1.CompletedItems, ( System.IO.Stream)stream);
        }
        if(null != (object)obj1.TotalItems)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(obj1.TotalItems, ( System.IO.Stream)stream);
        }
        // Only a true CanDisplayItemCounts is written; false produces no bytes.
        if(obj1.CanDisplayItemCounts != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.CanDisplayItemCounts, ( System.IO.Stream)stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, ( System.IO.Stream)stream);
    }
    /// <summary>
    /// Bind and Unbind do nothing because this type has no events to forward.
    /// </summary>
    public void Bind( object obj)
    {
    }
    public void Unbind( object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.BackgroundOperation obj1 = (Zalsabex.Broker.Api.BackgroundOperation) obj;
        int mc = methodid;
        switch(mc)
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Adapter for BackgroundWork objects: eleven nested objects, several flags and optional timestamps
/// serialized with tags 1 to 17, and one callable method.
/// </summary>
public class Eldelin_Broker_Api_BackgroundWork_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_BackgroundWork_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_BackgroundWork_Proxy(( Zalsabex.Broker.Remoting.IRemotingContext)this._cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_BackgroundWork_Proxy obj1 = (Eldelin_Broker_Api_BackgroundWork_Proxy) obj;
        obj1.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.BackgroundWork obj1 = (Zalsabex.Broker.Api.BackgroundWork) obj;
        // Each nested member is handed to the context's PutObject, not written field by field
        // here, so its encoding is decided by the context and its own adapter.
        if(null != (object)(obj1.Import))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, ( System.IO.Stream)stream);
            // The third argument passed to PutObject is false for every nested member of this
            // type.
            this._cx.PutObject(( object)obj1.Import, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.MetadataImprovement))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.MetadataImprovement, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.MetadataUpdate))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.MetadataUpdate, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.AdditionalImageRetrieval))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.AdditionalImageRetrieval, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.AudioAnalysis))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.AudioAnalysis, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.ReTagExtract))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.ReTagExtract, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.ReIdentify))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.ReIdentify, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.TidalLibrarySync))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.TidalLibrarySync, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.QobuzLibrarySync))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.QobuzLibrarySync, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.KKBoxLibrarySync))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.KKBoxLibrarySync, ( System.IO.Stream)stream, ( bool)false);
        }
        if(null != (object)(obj1.BackgroundOperations))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, ( System.IO.Stream)stream);
            this._cx.PutObject(( object)obj1.BackgroundOperations, ( System.IO.Stream)stream, ( bool)false);
        }
        // The boolean fields follow the same rule as elsewhere: only true values are tagged and
        // written.
        if(obj1.BackgroundWorkSchedulingEnabled != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.BackgroundWorkSchedulingEnabled, ( System.IO.Stream)stream);
        }
        if(obj1.IsWithinMaintenanceWindow != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.IsWithinMaintenanceWindow, ( System.IO.Stream)stream);
        }
        // Optional timestamps use the boxed null test, so an absent value is skipped and a present
        // one is written with WriteOptionalDateTime under its own tag.
        if(null != (object)obj1.LastSuccessfulMaintenanceRun)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(obj1.LastSuccessfulMaintenanceRun, ( System.IO.Stream)stream);
        }
        if(null != (object)obj1.LastSuccessfulMaintenanceRunUtc)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(obj1.LastSuccessfulMaintenanceRunUtc, ( System.IO.Stream)stream);
        }
        if(obj1.IsAlertSnoozed != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.IsAlertSnoozed, ( System.IO.Stream)stream);
        }
        // SnoozeUntil is written independently of IsAlertSnoozed, so either can appear on the wire
        // without the other.
        if(null != (object)obj1.SnoozeUntil)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(obj1.SnoozeUntil, ( System.IO.Stream)stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, ( System.IO.Stream)stream);
    }
    public void Bind( object obj)
    {
    }
    public void Unbind( object obj)
    {
    }
    /// <summary>
    /// Dispatches by method id; id 31 is the only one this type accepts.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.BackgroundWork obj1 = (Zalsabex.Broker.Api.BackgroundWork) obj;
        int mc = methodid;
        switch(mc)
        {
            case 31:
            {
                // SnoozeAlert takes no arguments, so nothing is read from r and pos is left
                // unchanged; cb_result is not invoked on this path.
                obj1.SnoozeAlert();
                break;
            }
            
            default:
            {
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
            }
            
        } // end of switch
    }
}

/// <summary>
/// Adapter for Settings objects: 32 serialized fields and ten setter methods under ids 21 to 30.
/// </summary>
public class Eldelin_Broker_Api_Settings_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_Settings_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        // This adapter creates Zalsabex_Broker_Api_Settings_Proxy, and Populate casts to the same
        // type, so the two must be changed together.
        return new Zalsabex_Broker_Api_Settings_Proxy(( Zalsabex.Broker.Remoting.IRemotingContext)this._cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex_Broker_Api_Settings_Proxy obj1 = (Zalsabex_Broker_Api_Settings_Proxy) obj;
        obj1.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.Settings obj1 = (Zalsabex.Broker.Api.Settings) obj;
        // Each setting comes in groups such as Supported, Default and current value, and each one
        // is tagged separately so the receiver gets all three; false values are omitted.
        if(obj1.EnableValbedorStreamingSupported != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableValbedorStreamingSupported, ( System.IO.Stream)stream);
        }
        if(obj1.EnableValbedorStreamingDefault != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableValbedorStreamingDefault, ( System.IO.Stream)stream);
        }
        if(obj1.EnableValbedorStreaming != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableValbedorStreaming, ( System.IO.Stream)stream);
        }
        if(obj1.EnableSqueezeboxSupported != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableSqueezeboxSupported, ( System.IO.Stream)stream);
        }
        if(obj1.EnableSqueezeboxDefault != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableSqueezeboxDefault, ( System.IO.Stream)stream);
        }
        if(obj1.EnableSqueezebox != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableSqueezebox, ( System.IO.Stream)stream);
        }
        if(obj1.NetworkHasSqueezeboxActivity != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.NetworkHasSqueezeboxActivity, ( System.IO.Stream)stream);
        }
        if(obj1.EnableServerSupported != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableServerSupported, ( System.IO.Stream)stream);
        }
        if(obj1.EnableServerDefault != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableServerDefault, ( System.IO.Stream)stream);
        }
        if(obj1.EnableServer != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.EnableServer, ( System.IO.Stream)stream);
        }
        if(obj1.UpdatesSupported != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.UpdatesSupported, ( System.IO.Stream)stream);
        }
        // Enums are compared through their int value, so a member whose value is 0 is never
        // written. A non-zero mode of 2, for example, produces tag 13 followed by the integer 2.
        if(0 != (int)obj1.UpdateModeDefault)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.UpdateModeDefault, ( System.IO.Stream)stream);
        }
        if(0 != (int)obj1.UpdateMode)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.UpdateMode, ( System.IO.Stream)stream);
        }
        if(obj1.AnalysisSupported != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.AnalysisSupported, ( System.IO.Stream)stream);
        }
        if(0 != (int)obj1.AnalysisSpeedDefault)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.AnalysisSpeedDefault, ( System.IO.Stream)stream);
        }
        if(0 != (int)obj1.AnalysisSpeed)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.AnalysisSpeed, ( System.IO.Stream)stream);
        }
        if(obj1.OnDemandAnalysisSpeedSupported != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.OnDemandAnalysisSpeedSupported, ( System.IO.Stream)stream);
        }
        if(0 != (int)obj1.OnDemandAnalysisSpeedDefault)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.OnDemandAnalysisSpeedDefault, ( System.IO.Stream)stream);
        }
        if(0 != (int)obj1.OnDemandAnalysisSpeed)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.OnDemandAnalysisSpeed, ( System.IO.Stream)stream);
        }
        if(obj1.ParallelAnalysisSupported != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.ParallelAnalysisSupported, ( System.IO.Stream)stream);
        }
        // Plain int settings follow the zero-skip rule too, so a ParallelAnalysisDefault of 0 adds
        // no bytes.
        if(0 != obj1.ParallelAnalysisDefault)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.ParallelAnalysisDefault, ( System.IO.Stream)stream);
        }
        if(0 != obj1.ParallelAnalysis)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.ParallelAnalysis, ( System.IO.Stream)stream);
        }
        // The effective count is what ParallelAnalysis gives: the stored count capped at the
        // processor count, 0 outside the scheduled window.
        if(0 != obj1.ParallelAnalysis)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.ParallelAnalysis, ( System.IO.Stream)stream);
        }
        if(0 != obj1.ParallelAnalysisMaxValue)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.ParallelAnalysisMaxValue, ( System.IO.Stream)stream);
        }
        // Schedule times are seconds after midnight, for example 22:00 is 79200. A time of exactly
        // midnight is 0 and is therefore omitted, the same as an unset value.
        if(0 != obj1.BackgroundWorkScheduledStartSecondsAfterMidnight)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.BackgroundWorkScheduledStartSecondsAfterMidnight, ( System.IO.Stream)stream);
        }
        if(0 != obj1.BackgroundWorkScheduledEndSecondsAfterMidnight)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj1.BackgroundWorkScheduledEndSecondsAfterMidnight, ( System.IO.Stream)stream);
        }
        if(obj1.BackgroundWorkSchedulingDisabled != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj1.BackgroundWorkSchedulingDisabled, ( System.IO.Stream)stream);
        }
        // The three machine-name strings are written only when non-null; empty strings are still
        // tagged and written.
        if(null != (object)(obj1.MachineName))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(obj1.MachineName, ( System.IO.Stream)stream);
        }
        if(null != (object)(obj1.MachineNameDefault))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(obj1.MachineNameDefault, ( System.IO.Stream)stream);
        }
        if(null != (object)(obj1.MachineNameBase))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(obj1.MachineNameBase, ( System.IO.Stream)stream);
        }
        // DeviceClass and DeviceType are enums written as ints under the last two tags before the
        // terminator.
        if(0 != (int)obj1.DeviceClass)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.DeviceClass, ( System.IO.Stream)stream);
        }
        if(0 != (int)obj1.DeviceType)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32, ( System.IO.Stream)stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)obj1.DeviceType, ( System.IO.Stream)stream);
        }
        // Terminator tag 0 closes the Settings field list.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, ( System.IO.Stream)stream);
    }
    public void Bind( object obj)
    {
    }
    public void Unbind( object obj)
    {
    }
    /// <summary>
    /// Arguments are read from r in the order each setter declares them, each read advancing pos;
    /// synchronous setters return without touching cb_result, while SetUpdateMode and
    /// SetMachineName reply through it.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Settings obj1 = (Zalsabex.Broker.Api.Settings) obj;
        int mc = methodid;
        switch(mc)
        {
            case 21:
            {
                // Ids 21 to 23 each read one boolean and pass it to the matching enable setter.
                bool par_enabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                obj1.SetEnableValbedorStreaming(par_enabled);
                break;
            }
            
            case 22:
            {
                bool par_enabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                obj1.SetEnableSqueezebox(par_enabled);
                break;
            }
            
            case 23:
            {
                bool par_enabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                obj1.SetEnableServer(par_enabled);
                break;
            }
            
            case 24:
            {
                // The integer is cast to UpdateMode without any range check here, so any value
                // read from the buffer reaches SetUpdateMode.
                Zalsabex.Broker.Api.UpdateMode par_mode = (Zalsabex.Broker.Api.UpdateMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // The setter completes through a callback. On success the caller gets an empty
                // byte array, because the method returns no value; on failure the original Result
                // is wrapped so its error is passed on.
                obj1.SetUpdateMode(par_mode,
                    new Base.ResultCallback((Base.Result result) => {
                        if (result.IsSuccess)
                        {
                            cb_result.Invoke(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result.Invoke(new Base.Result<byte[]>(result));
                        }
                    }));
                break;
            }
            
            case 25:
            {
                // Ids 25 and 26 both read an AnalysisSpeed as an integer but call different
                // setters: background and on-demand.
                Zalsabex.Broker.Api.AnalysisSpeed par_preference = (Zalsabex.Broker.Api.AnalysisSpeed)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                obj1.SetAnalysisSpeed(par_preference);
                break;
            }
            
            case 26:
            {
                Zalsabex.Broker.Api.AnalysisSpeed par_preference = (Zalsabex.Broker.Api.AnalysisSpeed)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                obj1.SetOnDemandAnalysisSpeed(par_preference);
                break;
            }
            
            case 27:
            {
                // The parallel-analysis count is passed through unchanged; no clamping happens in
                // this adapter.
                int par_value = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                obj1.SetParallelAnalysis(par_value);
                break;
            }
            
            case 28:
            {
                // Start is read before end, so the sender must encode them in that order or the
                // two times are swapped.
                int par_startSecondsAfterMidnight = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int par_endSecondsAfterMidnight = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                obj1.SetBackgroundWorkSchedule(par_startSecondsAfterMidnight, par_endSecondsAfterMidnight);
                break;
            }
            
            case 29:
            {
                // The boolean is passed to SetBackgroundWorkSchedulingDisabled, so true disables
                // scheduling.
                bool par_enabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                obj1.SetBackgroundWorkSchedulingDisabled(par_enabled);
                break;
            }
            
            case 30:
            {
                // The name is read as a string and passed as is; the reply uses the same
                // empty-on-success, wrapped-on-failure pattern as SetUpdateMode.
                string par_name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                obj1.SetMachineName(par_name,
                    new Base.ResultCallback((Base.Result result) => {
                        if (result.IsSuccess)
                        {
                            cb_result.Invoke(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result.Invoke(new Base.Result<byte[]>(result));
                        }
                    }));
                break;
            }
            
            default:
            {
                // Any id outside 21 to 30 throws before anything is read from the buffer.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
            }
            
        } // end of switch
    }
}

/// <summary>
/// Adapter for RemoteImport objects: no serialized state and four methods (ids 17 to 20) that run a
/// token-based import of uploaded files.
/// </summary>
public class Eldelin_Broker_Api_RemoteImport_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_RemoteImport_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RemoteImport_Proxy(( Zalsabex.Broker.Remoting.IRemotingContext)this._cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_RemoteImport_Proxy obj1 = (Eldelin_Broker_Api_RemoteImport_Proxy) obj;
        obj1.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.RemoteImport obj1 = (Zalsabex.Broker.Api.RemoteImport) obj;
        // The type has no serialized properties, so only the terminator tag is written.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, ( System.IO.Stream)stream);
    }
    public void Bind( object obj)
    {
    }
    public void Unbind( object obj)
    {
    }
    /// <summary>
    /// Begin returns a Guid token that AddFile, Commit and Cancel take as their first argument, so
    /// a client calls Begin first and then uses its token.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.RemoteImport obj1 = (Zalsabex.Broker.Api.RemoteImport) obj;
        int mc = methodid;
        switch(mc)
        {
            case 17:
            {
                // The single Guid argument is passed to Begin as par_fullImport.
                System.Guid par_fullImport = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
                obj1.Begin(par_fullImport,
                    new Base.ResultCallback<System.Guid>((Base.Result<System.Guid> result) => {
                        // The result is cast to the non-generic Result to read IsSuccess.
                        if (((Base.Result)result).IsSuccess)
                        {
                            // On success the returned Guid is serialized into a temporary stream
                            // and its bytes become the reply payload.
                            using (var stream = new System.IO.MemoryStream())
                            { 
                                Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(result.Value, stream);
                                cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
                            }
                        }
                        else
                        {
                            // On failure no value is written; the error Result is wrapped as a
                            // byte-array result.
                            cb_result.Invoke(new Base.Result<byte[]>((Base.Result)result));
                        }
                    }));
                break;
            }
            
            case 18:
            {
                System.Guid par_token = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
                // AddFile reads the token first and then a byte array, and returns no reply
                // through cb_result.
                byte[] par_bytes = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(r, ref pos);
                obj1.AddFile(par_token, par_bytes);
                break;
            }
            
            case 19:
            {
                System.Guid par_token = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
                // Commit completes asynchronously and replies with an empty byte array on success
                // or the wrapped error on failure.
                obj1.Commit(par_token,
                    new Base.ResultCallback((Base.Result result) => {
                        if (result.IsSuccess)
                        {
                            cb_result.Invoke(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result.Invoke(new Base.Result<byte[]>(result));
                        }
                    }));
                break;
            }
            
            case 20:
            {
                System.Guid par_token = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
                // Cancel only needs the token and, like AddFile, returns without invoking
                // cb_result.
                obj1.Cancel(par_token);
                break;
            }
            
            default:
            {
                // Unknown ids throw MissingMethodException with the id in the message.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
            }
            
        } // end of switch
    }
}
