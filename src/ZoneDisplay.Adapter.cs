/*
 * Connects a zone-display object to the remoting layer. Create and Populate build and refresh
 * proxies for remote displays. Serialize writes the display's non-default properties as tags 1 to
 * 9, ending with 0, and sends nested zones and product data as object references through the
 * context. Call reads a method id and its arguments from the buffer and invokes the method on the
 * local display. Every method here takes a completion callback that forwards success or failure to
 * cb_result.
 */
using Eldelin.Broker.Remoting;
using Base;
using System;
using System.IO;

public class Eldelin_Broker_Api_ZoneDisplay_Adapter:ITypeAdapter {
    /// <summary>
    /// The context passed to created proxies and used to write and read object references.
    /// </summary>
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ZoneDisplay_Adapter(IRemotingContext cx) {
        _cx=cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_ZoneDisplay_Proxy(_cx,oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // obj must be a proxy created by Create; other types fail the cast.
        var proxy=(Eldelin_Broker_Api_ZoneDisplay_Proxy)obj;
        proxy.Populate(props,initial,r,ref pos);
    }

    public void Serialize(object obj, Stream stream) {
        // Serialize casts to the API display type, not the proxy, so it works on a local object.
        var src=(Eldelin.Broker.Api.ZoneDisplay)obj;
        if(src.Type!=default) {
            RemotingUtils.WriteFlexInt( 1, stream);
            RemotingUtils.WriteString(src.Type,stream);
        }
        if(src.Name!=default) {
            RemotingUtils.WriteFlexInt( 2, stream);
            RemotingUtils.WriteString(src.Name,stream);
        }
        // The zone collection, the active zone (tag 4) and the product (tag 9) go out as context
        // references, not inline data.
        if(src.AutomaticZones!=default) {
            RemotingUtils.WriteFlexInt( 3, stream);
            _cx.PutObject(src.AutomaticZones,stream,false);
        }
        if(src.ActiveZone!=default) {
            RemotingUtils.WriteFlexInt( 4, stream);
            _cx.PutObject(src.ActiveZone,stream,false);
        }
        // Each support flag and its matching setting have their own tags; false values are
        // omitted, so a missing tag means false.
        if(src.SupportsIsEnabled) {
            RemotingUtils.WriteFlexInt( 5, stream);
            RemotingUtils.WriteBoolean(src.SupportsIsEnabled,stream);
        }
        if(src.IsEnabled) {
            RemotingUtils.WriteFlexInt( 6, stream);
            RemotingUtils.WriteBoolean(src.IsEnabled,stream);
        }
        if(src.SupportsEnableLyrics) {
            RemotingUtils.WriteFlexInt( 7, stream);
            RemotingUtils.WriteBoolean(src.SupportsEnableLyrics,stream);
        }
        if(src.EnableLyrics) {
            RemotingUtils.WriteFlexInt( 8, stream);
            RemotingUtils.WriteBoolean(src.EnableLyrics,stream);
        }
        if(src.Product!=default) {
            RemotingUtils.WriteFlexInt( 9, stream);
            _cx.PutObject(src.Product,stream,false);
        }
        // Tag 0 closes the property list.
        RemotingUtils.WriteFlexInt( 0,stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        var proxy=(Eldelin.Broker.Api.ZoneDisplay)obj;
        switch(methodid) {
            case( 128) : {
                var p0=RemotingUtils.ReadString(r,ref pos);
                // Success becomes an empty byte payload; a failure is wrapped so its error reaches
                // cb_result.
                proxy.SetName(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 129) : {
                // The zone argument is read as an object reference through the context and cast to
                // a zone; a reference to any other type fails the cast.
                var p0=(Eldelin.Broker.Api.Zone)_cx.GetObject(r,ref pos);
                proxy.AddAutomaticZone(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 130) : {
                var p0=(Eldelin.Broker.Api.Zone)_cx.GetObject(r,ref pos);
                proxy.RemoveAutomaticZone(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 131) : {
                var p0=RemotingUtils.ReadBoolean(r,ref pos);
                proxy.SetIsEnabled(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 132) : {
                var p0=RemotingUtils.ReadBoolean(r,ref pos);
                proxy.SetEnableLyrics(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 133) : {
                var p0=(Eldelin.Broker.Api.Zone)_cx.GetObject(r,ref pos);
                proxy.Activate(p0,(Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            case( 134) : {
                // Deactivate reads no argument, so pos is not advanced for this id.
                proxy.Deactivate((Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            // Fully qualified because System is also imported and declares a type with this name.
            default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
