public class Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy:global::Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy,global::Zalsabex.Broker.RemotingThread>,global::Zalsabex.Broker.Remoting.IReferenceTypeProxy,global::Zalsabex.Broker.Api.AudioDeviceCommonConfig
{
readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
readonly long _oid;
/// <summary>
/// Cached remote flag; it is false until Populate reads LocalId 1, and Reset sets it back to false.
/// </summary>
bool _backing__Eldelin_Broker_Api_AudioDeviceCommonConfig_supportsdspconfig;
internal Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy(global::Zalsabex.Broker.Remoting.IRemotingContext cx,long oid)
{
this._cx=cx;
this._oid=oid;
}
protected override Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy Copy()
{
// MemberwiseClone makes a shallow copy, so the clone keeps the same context reference and object
// id and addresses the same remote object.
Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy h=(Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy)MemberwiseClone();
return h;
}
global::Zalsabex.Broker.Remoting.IRemotingContext global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
{
get
{
return this._cx;
}
}
long global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
{
get
{
return this._oid;
}
}
internal void Reset()
{
// Restoring the default lets a later Populate drop values that an update leaves out.
this._backing__Eldelin_Broker_Api_AudioDeviceCommonConfig_supportsdspconfig=false;
}
internal void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props,bool initial,byte[] r,ref int pos)
{
// On every call after the first, WriteBarrier(false) runs and then Reset, so the update replaces
// the whole state. For example, a stream whose first flex int is 0 leaves the flag false even if
// true was cached before.
if(!initial)
{
WriteBarrier(false);
Reset();
}
int pi;
while((pi=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r,ref pos))!=0)
{
// pi indexes the caller's mapping table, and the mapping's LocalId picks the field, not pi itself;
// an index of 5 whose mapping has LocalId 1 still sets the flag.
global::Zalsabex.Broker.Remoting.PropertyMapping p=props[pi];
switch(p.LocalId)
{
case 1:
this._backing__Eldelin_Broker_Api_AudioDeviceCommonConfig_supportsdspconfig=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
default:
// The mapping steps over values this proxy does not know, so pos lands on the next index and not
// in the middle of a value.
p.Skip(r,ref pos);
break;
}
}
}
void global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos)
{
switch(eid)
{
default:
throw new global::Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
}
}
void global::Zalsabex.Broker.Api.AudioDeviceCommonConfig.GetConfigInfo(global::Base.ResultCallback<global::Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo> cb_result)
{
Post(new global::System.Action<global::Eldelin.Concurrency.ClientContext>((global::Eldelin.Concurrency.ClientContext clientcx)=>
{
using(global::System.IO.MemoryStream ms=new global::System.IO.MemoryStream())
{
// Nothing is written to the stream, so method 331 is sent with an empty argument array.
this._cx.CallMethod(this._oid,331,ms.ToArray(),new global::Base.ResultCallback<byte[]>((global::Base.Result<byte[]> result)=>
{
if(result.IsSuccess)
{
int rpos=0;
// The reply is decoded from offset 0 and cast to the info type; a reply of another type throws
// InvalidCastException here.
global::Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo ret=(global::Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo)this._cx.GetObject(result.Value,ref rpos);
// With a null callback the remote call is still made and the decoded result is discarded.
if(cb_result!=null)
clientcx.Post(new global::System.Action(()=>cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo>(ret))));
}
else
{
// The untyped Result carries the failure into a Result of the expected type.
if(cb_result!=null)
clientcx.Post(new global::System.Action(()=>cb_result(new global::Base.Result<global::Zalsabex.Broker.Api.AudioDeviceCommonConfigInfo>((global::Base.Result)result))));
}
}));
}
}));
}
void global::Zalsabex.Broker.Api.AudioDeviceCommonConfig.EditConfig(global::Zalsabex.Broker.Api.AudioDeviceCommonConfigEdit edit,global::Base.ResultCallback cb_result)
{
Post(new global::System.Action<global::Eldelin.Concurrency.ClientContext>((global::Eldelin.Concurrency.ClientContext clientcx)=>
{
using(global::System.IO.MemoryStream ms=new global::System.IO.MemoryStream())
{
// edit must be written before ms.ToArray, because that array becomes the request body for method
// 332.
this._cx.PutObject(edit,ms,false);
this._cx.CallMethod(this._oid,332,ms.ToArray(),new global::Base.ResultCallback<byte[]>((global::Base.Result<byte[]> result)=>
{
// The reply bytes are ignored; only success or failure reaches the caller.
if(cb_result!=null)
clientcx.Post(new global::System.Action(()=>cb_result(new global::Base.Result((global::Base.Result)result))));
}));
}
}));
}
void global::Zalsabex.Broker.Api.AudioDeviceCommonConfig.GetDspConfig(global::Base.ResultCallback<global::Zalsabex.Broker.Api.DspConfig> conf)
{
Post(new global::System.Action<global::Eldelin.Concurrency.ClientContext>((global::Eldelin.Concurrency.ClientContext clientcx)=>
{
using(global::System.IO.MemoryStream ms=new global::System.IO.MemoryStream())
{
// Method 333 follows the same request and reply path as GetConfigInfo but decodes a DspConfig.
this._cx.CallMethod(this._oid,333,ms.ToArray(),new global::Base.ResultCallback<byte[]>((global::Base.Result<byte[]> result)=>
{
if(result.IsSuccess)
{
int rpos=0;
global::Zalsabex.Broker.Api.DspConfig ret=(global::Zalsabex.Broker.Api.DspConfig)this._cx.GetObject(result.Value,ref rpos);
if(conf!=null)
clientcx.Post(new global::System.Action(()=>conf(new global::Base.Result<global::Zalsabex.Broker.Api.DspConfig>(ret))));
}
else
{
if(conf!=null)
clientcx.Post(new global::System.Action(()=>conf(new global::Base.Result<global::Zalsabex.Broker.Api.DspConfig>((global::Base.Result)result))));
}
}));
}
}));
}
bool global::Zalsabex.Broker.Api.AudioDeviceCommonConfig.SupportsDspConfig
{
get
{
// Read returns the cached flag and makes no remote call.
return Read(self=>self._backing__Eldelin_Broker_Api_AudioDeviceCommonConfig_supportsdspconfig);
}
}
}
