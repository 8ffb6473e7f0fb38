/*
 * Creates Zalsabex_Broker_Api_Library_Proxy objects that share one remoting context, and fills
 * their properties from a serialized byte buffer.
 */
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public partial class Zalsabex_Broker_Api_Library_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_Library_Adapter(IRemotingContext cx) 
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex_Broker_Api_Library_Proxy(_cx, oid);
	}

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException unless obj is a Zalsabex_Broker_Api_Library_Proxy,
        // as Create produces.
        var proxy = (Zalsabex_Broker_Api_Library_Proxy)obj;
        // pos is passed by ref, so the proxy's own Populate can move the caller's read position.
        proxy.Populate(props, initial, r, ref pos);
    }
}
