/*
 * Connects ZalsabexApiSettings objects to the remoting context in both directions. Serialize sends
 * SettingsJson as field 1 when it is not null, then the 0 terminator. Bind and Unbind add and
 * remove the Invalidated handler. The handler queues notification 9 on the context with an empty
 * payload. Call runs SaveSettings, ButtonPress or Destroy by id, and the first two send back their
 * result object through PutObject.
 */
using System;
using System.IO;

/// <summary>
/// Adapts ZalsabexApiSettings objects, including forwarding their Invalidated event to remote
/// listeners.
/// </summary>
public class Zalsabex_Broker_Api_ZalsabexApiSettings_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public
Zalsabex_Broker_Api_ZalsabexApiSettings_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
                                _cx = cx;
                    }
        public object Create(long oid) {
        return new Eldelin_Broker_Api_ZalsabexApiSettings_Proxy(_cx, oid);
        }

        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_ZalsabexApiSettings_Proxy p = (Eldelin_Broker_Api_ZalsabexApiSettings_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
}

        public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.ZalsabexApiSettings val = (Zalsabex.Broker.Api.ZalsabexApiSettings)obj;
        if(val.SettingsJson != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.SettingsJson, stream);
        }
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

        public void Bind(object obj) {
        var rogue = (Zalsabex.Broker.Api.ZalsabexApiSettings)obj;
        rogue.Invalidated += new System.Action<Zalsabex.Broker.Api.ZalsabexApiSettings>(this.ev_Invalidated);
        }

        /// <summary>
        /// Removal works with a new delegate because .NET delegates with the same target and method
        /// are equal, so it detaches the handler that Bind added.
        /// </summary>
        public void Unbind(object obj) {
        var rogue = (Zalsabex.Broker.Api.ZalsabexApiSettings)obj;
        rogue.Invalidated -= new System.Action<Zalsabex.Broker.Api.ZalsabexApiSettings>(this.ev_Invalidated);
        }

        /// <summary>
        /// NotifyEvent runs inside DispatchEvent, so the remote notification is sent when the
        /// context runs the queued action, not on the raising thread.
        /// </summary>
        public void
ev_Invalidated(Zalsabex.Broker.Api.ZalsabexApiSettings obj) {
_cx.DispatchEvent(() => {
_cx.NotifyEvent(obj, 9, Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes);
});
}

        public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        Zalsabex.Broker.Api.ZalsabexApiSettings rogue = (Zalsabex.Broker.Api.ZalsabexApiSettings)obj;
            switch(methodid) {
        // The JSON string is read before the dry-run flag, and both go to SaveSettings unchanged.
        case 23: {
var values_str = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
var is_dry_run = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
rogue.SaveSettings(values_str, is_dry_run, delegate(Base.Result<Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult> result) {
    // The result is a structured object, so it is written with _cx.PutObject instead of a
    // primitive writer.
    if(result.IsSuccess)
        using(var mem = new MemoryStream()) { _cx.PutObject(result.Value, mem, false); cb_result(new Base.Result<byte[]>(mem.ToArray())); }
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 24: {
var layout_str = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
var button = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
rogue.ButtonPress(layout_str, button, delegate(Base.Result<Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult> result) {
    if(result.IsSuccess)
        using(var mem = new MemoryStream()) { _cx.PutObject(result.Value, mem, false); cb_result(new Base.Result<byte[]>(mem.ToArray())); }
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 25: {
// Destroy takes no arguments, and this case does not call cb_result.
rogue.Destroy();
    break;
}
    default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
}
}
}
