public class Eldelin_Broker_Api_ExternalSourceControl_Proxy:global::Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ExternalSourceControl_Proxy,global::Zalsabex.Broker.RemotingThread>,global::Zalsabex.Broker.Remoting.IReferenceTypeProxy,global::Zalsabex.Broker.Api.ExternalSourceControl
{
readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
readonly long _oid;
/// <summary>
/// The four strings stay null until Populate reads their LocalIds (1 to 4), and Reset sets them
/// back to null.
/// </summary>
string _backing__Eldelin_Broker_Api_ExternalSourceControl_uniqueid;
string _backing__Eldelin_Broker_Api_ExternalSourceControl_displayname;
string _backing__Eldelin_Broker_Api_ExternalSourceControl_extensiondisplayname;
string _backing__Eldelin_Broker_Api_ExternalSourceControl_extensionpublisher;
internal Eldelin_Broker_Api_ExternalSourceControl_Proxy(global::Zalsabex.Broker.Remoting.IRemotingContext cx,long oid)
{
this._cx=cx;
this._oid=oid;
}
protected override Eldelin_Broker_Api_ExternalSourceControl_Proxy Copy()
{
// The shallow copy shares the context and object id with the source proxy.
Eldelin_Broker_Api_ExternalSourceControl_Proxy h=(Eldelin_Broker_Api_ExternalSourceControl_Proxy)MemberwiseClone();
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
/// <summary>
/// Clearing every string means an update that lists only DisplayName leaves the other three null.
/// </summary>
internal void Reset()
{
this._backing__Eldelin_Broker_Api_ExternalSourceControl_uniqueid=null;
this._backing__Eldelin_Broker_Api_ExternalSourceControl_displayname=null;
this._backing__Eldelin_Broker_Api_ExternalSourceControl_extensiondisplayname=null;
this._backing__Eldelin_Broker_Api_ExternalSourceControl_extensionpublisher=null;
}
internal void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props,bool initial,byte[] r,ref int pos)
{
if(!initial)
{
// WriteBarrier(false) runs before Reset, the same order Populate uses in the other proxies.
WriteBarrier(false);
Reset();
}
int pi;
while((pi=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r,ref pos))!=0)
{
// LocalId, not the wire index, picks the field, so the server's index numbering may differ from 1
// to 4.
global::Zalsabex.Broker.Remoting.PropertyMapping p=props[pi];
switch(p.LocalId)
{
case 1:
// ReadString advances pos past the string, so the next ReadFlexInt reads the following index.
this._backing__Eldelin_Broker_Api_ExternalSourceControl_uniqueid=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case 2:
this._backing__Eldelin_Broker_Api_ExternalSourceControl_displayname=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case 3:
this._backing__Eldelin_Broker_Api_ExternalSourceControl_extensiondisplayname=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case 4:
this._backing__Eldelin_Broker_Api_ExternalSourceControl_extensionpublisher=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
default:
// Skipping unknown properties keeps pos aligned for the next pair.
p.Skip(r,ref pos);
break;
}
}
// Changed is raised only after the loop ends, so handlers never see a half-applied update; the
// first Populate raises nothing.
if(!initial)
{
FireEvent<global::System.Action<global::Zalsabex.Broker.Api.ExternalSourceControl>>(Eldelin_Broker_Api_ExternalSourceControl_ChangedEvent,
 h=>h((global::Zalsabex.Broker.Api.ExternalSourceControl)this));
}
}
void global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos)
{
switch(eid)
{
default:
// No event ids are defined for this type, so any id throws.
throw new global::Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
}
}
/// <summary>
/// Static, so every instance uses this one Event object as its key for AddHandler, RemoveHandler
/// and FireEvent.
/// </summary>
static global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.ExternalSourceControl>> Eldelin_Broker_Api_ExternalSourceControl_ChangedEvent=new global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.ExternalSourceControl>>();
event global::System.Action<global::Zalsabex.Broker.Api.ExternalSourceControl> global::Zalsabex.Broker.Api.ExternalSourceControl.Changed
{
add
{
AddHandler(Eldelin_Broker_Api_ExternalSourceControl_ChangedEvent,value);
}
remove
{
RemoveHandler(Eldelin_Broker_Api_ExternalSourceControl_ChangedEvent,value);
}
}
string global::Zalsabex.Broker.Api.ExternalSourceControl.UniqueId
{
get
{
// Returns the cached value from the last Populate without a remote call; it may be null.
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalSourceControl_uniqueid);
}
}
string global::Zalsabex.Broker.Api.ExternalSourceControl.DisplayName
{
get
{
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalSourceControl_displayname);
}
}
string global::Zalsabex.Broker.Api.ExternalSourceControl.ExtensionDisplayName
{
get
{
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalSourceControl_extensiondisplayname);
}
}
string global::Zalsabex.Broker.Api.ExternalSourceControl.ExtensionPublisher
{
get
{
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalSourceControl_extensionpublisher);
}
}
}
/// <summary>
/// Mirrors the source control proxy field for field, with its own static event key and the
/// ExternalVolumeControl interface.
/// </summary>
public class Eldelin_Broker_Api_ExternalVolumeControl_Proxy:global::Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ExternalVolumeControl_Proxy,global::Zalsabex.Broker.RemotingThread>,global::Zalsabex.Broker.Remoting.IReferenceTypeProxy,global::Zalsabex.Broker.Api.ExternalVolumeControl
{
readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
readonly long _oid;
/// <summary>
/// Filled by Populate from LocalIds 1 to 4 in this order; null before the first update and after
/// Reset.
/// </summary>
string _backing__Eldelin_Broker_Api_ExternalVolumeControl_uniqueid;
string _backing__Eldelin_Broker_Api_ExternalVolumeControl_displayname;
string _backing__Eldelin_Broker_Api_ExternalVolumeControl_extensiondisplayname;
string _backing__Eldelin_Broker_Api_ExternalVolumeControl_extensionpublisher;
internal Eldelin_Broker_Api_ExternalVolumeControl_Proxy(global::Zalsabex.Broker.Remoting.IRemotingContext cx,long oid)
{
this._cx=cx;
this._oid=oid;
}
protected override Eldelin_Broker_Api_ExternalVolumeControl_Proxy Copy()
{
// Both copies keep the same _cx and _oid.
Eldelin_Broker_Api_ExternalVolumeControl_Proxy h=(Eldelin_Broker_Api_ExternalVolumeControl_Proxy)MemberwiseClone();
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
// Resetting to null drops any value that a non-initial update does not resend.
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_uniqueid=null;
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_displayname=null;
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_extensiondisplayname=null;
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_extensionpublisher=null;
}
internal void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props,bool initial,byte[] r,ref int pos)
{
if(!initial)
{
// Later updates start from a cleared cache, so a property missing from the stream reads as null
// afterwards.
WriteBarrier(false);
Reset();
}
int pi;
while((pi=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r,ref pos))!=0)
{
// The index read above is a position in props, and its LocalId selects the case.
global::Zalsabex.Broker.Remoting.PropertyMapping p=props[pi];
switch(p.LocalId)
{
case 1:
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_uniqueid=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case 2:
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_displayname=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case 3:
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_extensiondisplayname=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case 4:
this._backing__Eldelin_Broker_Api_ExternalVolumeControl_extensionpublisher=global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
default:
// The mapping knows how long the unknown value is, so skipping keeps the stream aligned.
p.Skip(r,ref pos);
break;
}
}
// Raised once per non-initial update, after all four fields hold their new values, with this proxy
// cast to the interface as the argument.
if(!initial)
{
FireEvent<global::System.Action<global::Zalsabex.Broker.Api.ExternalVolumeControl>>(Eldelin_Broker_Api_ExternalVolumeControl_ChangedEvent,
 h=>h((global::Zalsabex.Broker.Api.ExternalVolumeControl)this));
}
}
void global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos)
{
switch(eid)
{
default:
// This proxy has no events, so every event id reaches this throw.
throw new global::Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
}
}
/// <summary>
/// Separate from the source control's key, so handlers on one type never receive the other type's
/// Changed.
/// </summary>
static global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.ExternalVolumeControl>> Eldelin_Broker_Api_ExternalVolumeControl_ChangedEvent=new global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.ExternalVolumeControl>>();
event global::System.Action<global::Zalsabex.Broker.Api.ExternalVolumeControl> global::Zalsabex.Broker.Api.ExternalVolumeControl.Changed
{
add
{
// Handlers are registered against the static key together with this instance through the base
// class.
AddHandler(Eldelin_Broker_Api_ExternalVolumeControl_ChangedEvent,value);
}
remove
{
RemoveHandler(Eldelin_Broker_Api_ExternalVolumeControl_ChangedEvent,value);
}
}
string global::Zalsabex.Broker.Api.ExternalVolumeControl.UniqueId
{
get
{
// UniqueId comes from cached state filled by Populate and is null if no update has supplied it.
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalVolumeControl_uniqueid);
}
}
string global::Zalsabex.Broker.Api.ExternalVolumeControl.DisplayName
{
get
{
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalVolumeControl_displayname);
}
}
string global::Zalsabex.Broker.Api.ExternalVolumeControl.ExtensionDisplayName
{
get
{
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalVolumeControl_extensiondisplayname);
}
}
string global::Zalsabex.Broker.Api.ExternalVolumeControl.ExtensionPublisher
{
get
{
// Like the other getters, this returns the cached string through Read and makes no round trip.
return Read(self=>self._backing__Eldelin_Broker_Api_ExternalVolumeControl_extensionpublisher);
}
}
}
