/*
 * Maps RaatServerAudioDeviceConfigInfo, a record of three strings, to and from the remoting
 * stream. Populate reads tag/value pairs until a zero tag, translating each tag through the props
 * table to a local id. Serialize writes tags 1 to 3 for whichever strings are non-null, then zero.
 * Bind and Unbind do nothing, and remote calls are refused.
 */
using Base;
using Zalsabex.Broker.Api;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_RaatServerAudioDeviceConfigInfo_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_RaatServerAudioDeviceConfigInfo_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid)
    {
        return new RaatServerAudioDeviceConfigInfo();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        RaatServerAudioDeviceConfigInfo h = (RaatServerAudioDeviceConfigInfo)obj;
        int flex;
        while ((flex = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // An unknown local id falls to default, where the mapping skips the value so later
            // tags still line up.
            PropertyMapping p = props[flex];
            switch(p.LocalId) {
                case 1:
                    h.DeviceInfo = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    h.ConfigInfo = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    h.Config = RemotingUtils.ReadString(r, ref pos);
                    break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        RaatServerAudioDeviceConfigInfo h = (RaatServerAudioDeviceConfigInfo)obj;
        // A null string is left out rather than written, so the reader leaves that property as
        // Create's fresh instance holds it.
        if(h.DeviceInfo != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.DeviceInfo, stream);
        }
        if(h.ConfigInfo != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.ConfigInfo, stream);
        }
        if(h.Config != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(h.Config, stream);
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
    /// Every call is answered at once with Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
