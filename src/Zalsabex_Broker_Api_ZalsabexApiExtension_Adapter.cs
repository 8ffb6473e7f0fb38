/*
 * Writes ZalsabexApiExtension objects as a stream of tag and value pairs and dispatches method ids
 * 19 to 22 to the object, answering through cb_result. Create and Populate forward to the proxy
 * type with this adapter's context. Serialize writes tags 1 to 20 in fixed order, leaving out null
 * references and false flags, and always closes with tag 0. Call decodes no arguments for any id,
 * so r and pos are left as they were. Only the settings result carries a payload, encoded through
 * _cx; Bind and Unbind do nothing.
 */
using System;
using System.IO;

/// <summary>
/// Adapts ZalsabexApiExtension objects: writes extension details and status, and routes settings,
/// pairing and authorization calls.
/// </summary>
public class Zalsabex_Broker_Api_ZalsabexApiExtension_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        /// <summary>
        /// Used to build proxies, to encode the five service collections, and to encode the
        /// settings returned for id 19.
        /// </summary>
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public
Zalsabex_Broker_Api_ZalsabexApiExtension_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
                                _cx = cx;
                    }
        /// <summary>
        /// A new proxy is made for every call, tied to the given object id and this adapter's
        /// context.
        /// </summary>
        public object Create(long oid) {
        return new Eldelin_Broker_Api_ZalsabexApiExtension_Proxy(_cx, oid);
        }

        /// <summary>
        /// The cast throws unless obj is the proxy type from Create; the proxy's reads move pos
        /// forward for the caller.
        /// </summary>
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_ZalsabexApiExtension_Proxy p = (Eldelin_Broker_Api_ZalsabexApiExtension_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
}

        /// <summary>
        /// Same tagged-field layout as the other adapters: absent tags mean false or null, tag 0
        /// ends the list.
        /// </summary>
        public void Serialize(object obj, System.IO.Stream stream) {
        // The cast throws InvalidCastException for other types. Example: an extension with
        // ExtensionId and DisplayName set, IsEnabled true and everything else null or false writes
        // tag 2 with true, tag 8, tag 9, then tag 0. The order follows the tag numbers, not which
        // values are set.
        Zalsabex.Broker.Api.ZalsabexApiExtension val = (Zalsabex.Broker.Api.ZalsabexApiExtension)obj;
        if(val.UnauthorizedServices != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
    // Service collections are written through the context, which chooses the encoding for their
    // type; the last argument is passed as false throughout these adapters.
    _cx.PutObject(val.UnauthorizedServices, stream, false);
        }
        // Flags are written only when true, so any flag value on the wire is always true; a
        // missing tag means false.
        if(val.IsEnabled) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.IsEnabled, stream);
        }
        if(val.IsIncompatible) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.IsIncompatible, stream);
        }
        if(val.MissingServices != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
    _cx.PutObject(val.MissingServices, stream, false);
        }
        if(val.RequiredServices != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
    _cx.PutObject(val.RequiredServices, stream, false);
        }
        if(val.OptionalServices != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
    _cx.PutObject(val.OptionalServices, stream, false);
        }
        if(val.ProvidedServices != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
    _cx.PutObject(val.ProvidedServices, stream, false);
        }
        if(val.ExtensionId != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.ExtensionId, stream);
        }
        if(val.DisplayName != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.DisplayName, stream);
        }
        if(val.DisplayVersion != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.DisplayVersion, stream);
        }
        if(val.Publisher != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.Publisher, stream);
        }
        if(val.Email != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.Email, stream);
        }
        if(val.Website != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.Website, stream);
        }
        if(val.IPAddress != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.IPAddress, stream);
        }
        if(val.Token != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.Token, stream);
        }
        if(val.SupportsSettings) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.SupportsSettings, stream);
        }
        if(val.StatusMessage != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.StatusMessage, stream);
        }
        // StatusIsError is sent only when true, so a reader must default it to false even when
        // StatusMessage is present.
        if(val.StatusIsError) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.StatusIsError, stream);
        }
        if(val.NeedsPairing) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.NeedsPairing, stream);
        }
        if(val.NeedsAuthorization) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
    Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.NeedsAuthorization, stream);
        }
            // Tag 0 is written even when every property was skipped, so an all-default extension
            // encodes as a single 0 tag.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

        public void Bind(object obj) {
        }
        public void Unbind(object obj) {
        }

        public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // The cast throws for any object that is not a ZalsabexApiExtension; no case reads from r,
        // so pos is never moved.
        Zalsabex.Broker.Api.ZalsabexApiExtension rogue = (Zalsabex.Broker.Api.ZalsabexApiExtension)obj;
            switch(methodid) {
        // Id 19 is the one call here whose success reply carries data.
        case 19: {
// The returned settings object is written through the context, so it reaches the caller by way of
// its own adapter.
rogue.GetSettings(delegate(Base.Result<Zalsabex.Broker.Api.ZalsabexApiSettings> result) {
    // The MemoryStream is disposed only after its bytes are copied out by ToArray and handed to
    // cb_result. A failure is forwarded without any payload.
    if(result.IsSuccess)
        using(var mem = new MemoryStream()) { _cx.PutObject(result.Value, mem, false); cb_result(new Base.Result<byte[]>(mem.ToArray())); }
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 20: {
// Pair, Authorize and Deauthorize answer with an empty payload on success and forward any error
// unchanged.
rogue.Pair(delegate(Base.Result result) {
    if(result.IsSuccess)
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 21: {
rogue.Authorize(delegate(Base.Result result) {
    if(result.IsSuccess)
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 22: {
rogue.Deauthorize(delegate(Base.Result result) {
    if(result.IsSuccess)
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    // Ids other than 19 to 22 throw MissingMethodException at once, and cb_result is not called.
    default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
}
}
}
