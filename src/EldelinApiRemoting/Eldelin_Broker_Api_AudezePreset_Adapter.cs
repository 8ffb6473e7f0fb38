/// <summary>
/// Adapts the AudezePreset type to the remoting layer: Create wraps an object id in a proxy,
/// Populate passes incoming bytes to that proxy, and Serialize writes the single PresetKey property
/// as a tagged field. The switch in Call has no cases, so every method id that reaches it ends in a
/// MissingMethodException.
/// </summary>
public class Eldelin_Broker_Api_AudezePreset_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_AudezePreset_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudezePreset_Proxy(_cx, oid);
    }

    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AudezePreset_Proxy proxy = (Eldelin_Broker_Api_AudezePreset_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Eldelin.Broker.Api.AudezePreset o = (Eldelin.Broker.Api.AudezePreset)obj;

        // The key is written as tag 1 followed by the string only when it is not null, so a null
        // key produces just the closing 0 tag.
        if (null != o.PresetKey)
        {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteString(o.PresetKey, stream);
        }
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the empty switch, so an object of another type throws
        // InvalidCastException before the id is looked at.
        Eldelin.Broker.Api.AudezePreset o = (Eldelin.Broker.Api.AudezePreset)obj;

        switch (methodid)
        {
            default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
