/*
 * Maps remote calls onto a RemoteImport object and creates proxies for remote instances of it.
 * Call reads each argument from the request buffer r in order, moving pos forward, and then
 * invokes the method matching the id. Begin's Guid result and Commit's completion are turned into
 * byte-array results for cb_result. Serialize writes no properties, only the 0 terminator.
 */
using System;
using System.IO;

public class Zalsabex_Broker_Api_RemoteImport_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public
Zalsabex_Broker_Api_RemoteImport_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
                                _cx = cx;
                    }
        public object Create(long oid) {
        return new Eldelin_Broker_Api_RemoteImport_Proxy(_cx, oid);
        }

        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // obj must be a proxy built by Create; any other type makes this cast throw
        // InvalidCastException.
        Eldelin_Broker_Api_RemoteImport_Proxy p = (Eldelin_Broker_Api_RemoteImport_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
}

        public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.RemoteImport val = (Zalsabex.Broker.Api.RemoteImport)obj;
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

        public void Bind(object obj) {
        }
        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        Zalsabex.Broker.Api.RemoteImport rogue = (Zalsabex.Broker.Api.RemoteImport)obj;
            switch(methodid) {
        // Arguments must be read in the order the sender wrote them, because each read moves pos
        // past the bytes it used.
        case 26: {
var path = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
rogue.Begin(path, delegate(Base.Result<Guid> result) {
    // On success the Guid is written to a new stream and those bytes become the reply; on failure
    // the failed result is converted into a Result<byte[]>.
    if(result.IsSuccess)
        using(var mem = new MemoryStream()) { Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(result.Value, (System.IO.Stream)mem); cb_result(new Base.Result<byte[]>(mem.ToArray())); }
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 27: {
var session_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
var block = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(r, ref pos);
rogue.AddFile(session_id, block);
    break;
}
    case 28: {
var session_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
rogue.Commit(session_id, delegate(Base.Result result) {
    if(result.IsSuccess)
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 29: {
var session_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
rogue.Cancel(session_id);
    break;
}
    // An id outside 26 to 29 throws instead of being ignored.
    default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
}
}
}
