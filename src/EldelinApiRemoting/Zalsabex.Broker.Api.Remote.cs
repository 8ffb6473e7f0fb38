/*
 * Adapters that let the remoting layer build proxies for, fill in and write out the broker API's
 * string dictionary and data-list types. Each adapter keeps the remoting context it was given. It
 * hands that context and an object id to a new proxy in Create. Populate casts the object to that
 * proxy and passes the byte buffer and read position to the proxy's own Populate. Serialize casts
 * to the real collection and writes its count followed by its elements. Bind and Unbind do
 * nothing, and Call rejects every method id, so these collections expose state but no remote
 * methods.
 */
using System;
using System.Linq;
using System.IO;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

using Base;
using Eldelin.Broker.Api;

/// <summary>
/// Holds only an Init entry point, which writes a console message and sets up nothing else that is
/// shown here.
/// </summary>
public static class BrokerApiRemoting
{
    /// <summary>
    /// Calling Init more than once prints the message again each time, since no flag records an
    /// earlier call.
    /// </summary>
    public static void Init()
    {
        Console.WriteLine("Remoting Api Initialized");
    }
}
/// <summary>
/// Shared instances of the custom value types, created once when this class is first initialized
/// and then reused by any code that reads these static fields.
/// </summary>
internal static class CustomValues
{
    /// <summary>
    /// Each field is static readonly, so the reference cannot be replaced after type
    /// initialization, though the object it points to is not frozen by this declaration.
    /// </summary>
    public static readonly ProfileData_int_CustomValue Eldelin_Broker_Api_ProfileData_int_CustomValue = new ProfileData_int_CustomValue();
    public static readonly ProfileData_nullint Eldelin_Broker_Api_ProfileData_nullint = new ProfileData_nullint();
    public static readonly ProfileData_bool_CustomValue Eldelin_Broker_Api_ProfileData_bool_CustomValue = new ProfileData_bool_CustomValue();
    public static readonly ProfileData_PlayInfo_CustomValue Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue = new ProfileData_PlayInfo_CustomValue();
    public static readonly Point_CustomValue Eldelin_Broker_Api_Point_CustomValue = new Point_CustomValue();
    public static readonly Rect_CustomValue Eldelin_Broker_Api_Rect_CustomValue = new Rect_CustomValue();
    public static readonly NullDate_CustomValue Eldelin_Broker_Api_NullDate_CustomValue = new NullDate_CustomValue();
    public static readonly YearRange_CustomValue Eldelin_Broker_Api_YearRange_CustomValue = new YearRange_CustomValue();
}
/// <summary>
/// Adapter for DataDictionary&lt;string, string&gt;, the only type in this file whose elements are
/// written as key and value pairs instead of single items.
/// </summary>
public class Eldelin_Broker_Api_DataDictionary__string__string___Adapter : ITypeAdapter
{
    /// <summary>
    /// Context passed to every proxy this adapter creates, so each proxy is tied to the same
    /// remoting session as the adapter.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataDictionary__string__string___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Builds a new proxy for each call; the adapter keeps no cache of proxies by oid, so identity
    /// across calls depends on whoever calls Create.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_DataDictionary__string__string___Proxy(_cx, oid); }
    /// <summary>
    /// initial and props are passed through unchanged; the proxy decides how to read them, and it
    /// moves pos forward past the bytes it consumes.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // obj must be the proxy type made by Create, not a real DataDictionary, or this cast
        // throws InvalidCastException before any bytes are read.
        Eldelin_Broker_Api_DataDictionary__string__string___Proxy Cb_target = (Eldelin_Broker_Api_DataDictionary__string__string___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // Serialize takes the real dictionary while Populate takes the proxy, so writing works on
        // local objects and reading works on remote ones.
        DataDictionary<string, string> Cb_target = (DataDictionary<string, string>)obj;
        // The count is written first so a reader knows how many pairs follow; an empty dictionary
        // is written as a count of 0 with nothing after it.
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        // Pairs go out in the dictionary's enumeration order, key before value; for example
        // {"a":"x","b":"y"} is written as 2, "a", "x", "b", "y".
        foreach (var i in Cb_target)
        {
            RemotingUtils.WriteString(i.Key, stream);
            RemotingUtils.WriteString(i.Value, stream);
        }
    }
    /// <summary>
    /// Bind and Unbind are empty, so passing an object to them has no effect and nothing is tracked
    /// between the two calls.
    /// </summary>
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Any methodid, including 0 or a negative value, ends in this exception, whose message carries
    /// the id.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// This adapter handles DataList&lt;ZalsabexApiExtension&gt;. It follows the shared list pattern:
/// Serialize writes a count and then each element via the context's PutObject.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Adapter : ITypeAdapter
{
    /// <summary>
    /// Used only by Create and Serialize; Serialize needs it because each element is written
    /// through the context instead of being written inline.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// The oid is stored in the proxy as given; no check is made here that it is positive or not
    /// already in use.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy(_cx, oid); }
    /// <summary>
    /// Populate reads through the proxy's own Populate, which advances pos by the bytes it
    /// consumes.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiExtension___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// obj must be the real DataList&lt;ZalsabexApiExtension&gt;, or the cast throws
    /// InvalidCastException before anything is written to the stream.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        DataList<ZalsabexApiExtension> Cb_target = (DataList<ZalsabexApiExtension>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        // Elements are written in list order after the count, so a reader can loop exactly Count
        // times; the third argument to PutObject is false for every element in every object list
        // here.
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    /// <summary>
    /// Bind, like Unbind below, does nothing for this list.
    /// </summary>
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// This list exposes no callable methods, so every call ends in MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// This adapter handles DataList&lt;ZalsabexApiAuthorization&gt;, using the same
/// count-then-PutObject layout as the other object lists.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Adapter : ITypeAdapter
{
    /// <summary>
    /// Context shared with the proxies from Create and used by Serialize to write each
    /// authorization element.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Each call makes a fresh proxy bound to the stored context and the given oid.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZalsabexApiAuthorization___Proxy)obj;
        // The proxy moves pos past whatever it reads, so the caller's position is correct for the
        // next value after this returns.
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // A list that is not DataList<ZalsabexApiAuthorization> makes this cast throw
        // InvalidCastException before the count is written.
        DataList<ZalsabexApiAuthorization> Cb_target = (DataList<ZalsabexApiAuthorization>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;string&gt;, which unlike the object lists writes its elements directly
/// as strings instead of through the context.
/// </summary>
public class Eldelin_Broker_Api_DataList__string___Adapter : ITypeAdapter
{
    /// <summary>
    /// Stored for Create; Serialize for this list does not use it, because strings are written by
    /// RemotingUtils directly.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__string___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__string___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // A real DataList<string> passed here instead of the proxy fails the cast and throws
        // InvalidCastException.
        Eldelin_Broker_Api_DataList__string___Proxy Cb_target = (Eldelin_Broker_Api_DataList__string___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        DataList<string> Cb_target = (DataList<string>)obj;
        // Layout is the count and then each string in list order; for example ["p","q","r"] is
        // written as 3, "p", "q", "r".
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            RemotingUtils.WriteString(i, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// No method ids are known for string lists, so every Call throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;BackgroundOperation&gt;, using the count-then-PutObject layout.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast requires the proxy type returned by Create for this list.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // Writes the count and then passes each operation to the context; an empty list is written
        // as the count 0 alone.
        DataList<BackgroundOperation> Cb_target = (DataList<BackgroundOperation>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;Message&gt;; each message is written through the context's PutObject
/// after the count.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // The count comes from the list before the loop, and the loop then writes one PutObject
        // per element in order.
        DataList<Message> Cb_target = (DataList<Message>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;MessageTemplate&gt;, with the same count-then-PutObject layout as the
/// message list.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Binds the new proxy to the stored context and the given oid.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        DataList<MessageTemplate> Cb_target = (DataList<MessageTemplate>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;Location&gt;; reading goes through its proxy and writing through the
/// real list.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // Only a real DataList<Location> is accepted here; the proxy from Create fails this cast.
        DataList<Location> Cb_target = (DataList<Location>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;BumpMachine&gt;, laid out like the other object lists.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        DataList<BumpMachine> Cb_target = (DataList<BumpMachine>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        // Each machine is handed to the context in list order, one call per element after the
        // count.
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;Profile&gt;, using the count-then-PutObject layout.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy)obj;
        // The proxy decides what each property mapping means and moves pos past what it reads.
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        DataList<Profile> Cb_target = (DataList<Profile>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;Zone&gt;; Bind and Unbind are empty and Call always throws.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        DataList<Zone> Cb_target = (DataList<Zone>)obj;
        // A list of two zones is written as the count 2 and then two PutObject calls in list
        // order.
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;Endpoint&gt;, laid out like the zone list.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Endpoint___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Endpoint___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Endpoint___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Endpoint___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Endpoint___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // The cast must match the concrete element type; a list of another element type throws
        // InvalidCastException here.
        DataList<Endpoint> Cb_target = (DataList<Endpoint>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;ZoneDisplay&gt;, using the count-then-PutObject layout.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        DataList<ZoneDisplay> Cb_target = (DataList<ZoneDisplay>)obj;
        // An empty list still writes its count of 0, so a reader always finds a count before any
        // elements.
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;ExternalVolumeControl&gt;, with the same proxy, count and PutObject
/// handling as the other object lists.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        DataList<ExternalVolumeControl> Cb_target = (DataList<ExternalVolumeControl>)obj;
        // Writes the count first and then hands each control to the context in list order.
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
/// <summary>
/// Adapter for DataList&lt;ExternalSourceControl&gt;, the last object-list adapter, built the same
/// way as the volume control adapter.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy Cb_target = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy)obj;
        Cb_target.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // Writing starts only after this cast succeeds, so a wrong type throws before any bytes
        // reach the stream.
        DataList<ExternalSourceControl> Cb_target = (DataList<ExternalSourceControl>)obj;
        RemotingUtils.WriteInteger(Cb_target.Count, stream);
        foreach (var i in Cb_target)
            _cx.PutObject(i, stream, false);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// As in every adapter here, this call never answers through cb_result; it throws
    /// MissingMethodException with the method id.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
