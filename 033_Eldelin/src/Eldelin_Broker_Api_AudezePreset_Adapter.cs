/// <summary>
/// Adapts AudezePreset, which carries only a preset key and has no remote methods.
/// </summary>
public class Eldelin_Broker_Api_AudezePreset_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_AudezePreset_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudezePreset_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AudezePreset_Proxy proxy = (Eldelin_Broker_Api_AudezePreset_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes field 1 only when PresetKey is not null, then always ends with 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.AudezePreset o = (Zalsabex.Broker.Api.AudezePreset)obj;

        if (null != o.PresetKey)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.PresetKey, stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// This type has no callable methods, so every id throws MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.AudezePreset o = (Zalsabex.Broker.Api.AudezePreset)obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
