/*
 * Holds four adapters for lists of stream-format values: TidalStreamFormat, QobuzStreamFormat,
 * KKBoxStreamFormat and ZenvenexStreamFormat. Each one turns an object id into a proxy through
 * Create and hands incoming bytes to that proxy in Populate. Serialize writes the list count and
 * then each element cast to int, so these lists never send their elements through the context. In
 * every adapter, Call throws for any method id, and Bind and Unbind do nothing.
 */
using Eldelin.Broker.Api;
/// <summary>
/// Adapter for lists of TidalStreamFormat values.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Only Create reads the context here, because Serialize writes plain integers instead of
    /// objects.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // A new proxy is built on every call, so two calls with the same oid return two separate
        // instances.
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TidalStreamFormat___Proxy)obj;
        // Reading continues from pos, and the advanced position comes back to the caller through
        // the ref.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TidalStreamFormat> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TidalStreamFormat>)obj;
        // The count is written first, so an empty list produces just 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.TidalStreamFormat p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TidalStreamFormat>)h)
        {
            // The cast writes the element's underlying numeric value. A two-element list writes
            // count 2 followed by two integers.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)p, stream);
        }
    }

    public void Bind(object obj)
    {

    }
    public void Unbind(object obj)
    {

    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // Every id reaches this throw. For example, methodid 2 produces "unknown method id: 2".
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}


/// <summary>
/// Adapter for lists of QobuzStreamFormat values, with the same layout as the Tidal adapter above.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_QobuzStreamFormat___Proxy)obj;
        // The proxy moves pos past the bytes it reads, leaving r ready for the next reader.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.QobuzStreamFormat> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.QobuzStreamFormat>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.QobuzStreamFormat p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.QobuzStreamFormat>)h)
        {
            // Each value is written as a single integer, in enumeration order, after the count.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)p, stream);
        }
    }

    public void Bind(object obj)
    {

    }
    public void Unbind(object obj)
    {

    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method ids are recognised, so every call ends here.
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}


/// <summary>
/// Adapter for lists of KKBoxStreamFormat values: a count, then one integer for each value.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // This cast throws InvalidCastException if obj was not created by this adapter's Create.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_KKBoxStreamFormat___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.KKBoxStreamFormat> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.KKBoxStreamFormat>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.KKBoxStreamFormat p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.KKBoxStreamFormat>)h)
        {
            // The numeric value of the enum is written, not its name, so the reader must use the
            // same numbering.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)p, stream);
        }
    }

    public void Bind(object obj)
    {

    }
    public void Unbind(object obj)
    {

    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // This throw is reached for any methodid.
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}


/// <summary>
/// Adapter for lists of ZenvenexStreamFormat values, written as a count followed by each value as an
/// integer.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexStreamFormat___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Used only to construct proxies in Create.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexStreamFormat___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexStreamFormat___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexStreamFormat___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexStreamFormat___Proxy)obj;
        // The proxy decides what to read from r, using props and whether this is the initial
        // population.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexStreamFormat> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexStreamFormat>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.ZenvenexStreamFormat p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.ZenvenexStreamFormat>)h)
        {
            // A list of 3 values writes 4 integers in total: the count, then each value.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)p, stream);
        }
    }

    public void Bind(object obj)
    {

    }
    public void Unbind(object obj)
    {

    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // For example, methodid 9 gives "unknown method id: 9".
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
