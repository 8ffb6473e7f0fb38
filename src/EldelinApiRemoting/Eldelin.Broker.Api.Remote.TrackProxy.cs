using System;
using System.Linq;
using Eldelin;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using St = System.Threading;
/// <summary>
/// Every property interface is implemented explicitly, so the values can only be reached through a
/// cast to one of those interfaces. The base class takes this type as its first type argument,
/// which is why Copy and the Read lambdas are typed to the proxy itself.
/// </summary>
public class Eldelin_Broker_Api_Track_Proxy:Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Track_Proxy,Zalsabex.Broker.RemotingThread>,Zalsabex.Broker.Remoting.IReferenceTypeProxy,Zalsabex.Broker.Api.Track,Zalsabex.Broker.Api.TrackLite,Zalsabex.Broker.Api.TrackBase,Zalsabex.Broker.Api.FavoriteLite,Zalsabex.Broker.Api.FolderItem,Zalsabex.Broker.Api.ListenLaterLite  {
/// <summary>
/// Only the context and object id are set here. Every cached property keeps its CLR default until
/// the first Populate call, which is made with initial set to true.
/// </summary>
internal Eldelin_Broker_Api_Track_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx,long oid){
_cx = cx;
_oid = oid;
}
/// <summary>
/// Context and id are readonly, so they stay fixed for the proxy's lifetime, and the
/// IReferenceTypeProxy members hand them back unchanged.
/// </summary>
readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
readonly long _oid;
/// <summary>
/// MemberwiseClone makes a shallow copy. Flags and numbers are duplicated, but reference fields
/// such as the DataList, album, broker and context objects are shared between the original and the
/// copy.
/// </summary>
protected override Eldelin_Broker_Api_Track_Proxy Copy(){
Eldelin_Broker_Api_Track_Proxy h = (Eldelin_Broker_Api_Track_Proxy)this.MemberwiseClone();
return h;
}
/// <summary>
/// These two members let the remoting layer find out which context and object id this proxy stands
/// for. They return the fields directly rather than through Read, and no update can change them.
/// </summary>
Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
get{
return _cx;
}
}
long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
get{
return _oid;
}
}
/// <summary>
/// Each backing field holds the last decoded value of one interface property, and its name records
/// the interface and property it serves. Reset, the matching Populate case and the getter for a
/// property must all name the same field.
/// </summary>
string _backing__Eldelin_Broker_Api_Track_mediatitle;
/// <summary>
/// List-valued and object-valued fields are filled from _cx.GetObject and hold whatever object the
/// context returns. They are set back to null on every non-initial Populate before the new record
/// is applied.
/// </summary>
Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> _backing__Eldelin_Broker_Api_Track_playlists;
Zalsabex.Broker.Api.DataList<long> _backing__Eldelin_Broker_Api_Track_sourcetrackids;
Zalsabex.Broker.Api.Performance _backing__Eldelin_Broker_Api_Track_performancedetails;
/// <summary>
/// Nullable fields are null after Reset and whenever the latest record left them out, so null means
/// "not supplied" rather than zero.
/// </summary>
int? _backing__Eldelin_Broker_Api_Track_mqasamplerate;
int? _backing__Eldelin_Broker_Api_Track_lossybitrate;
bool _backing__Eldelin_Broker_Api_Track_istrackhidden;
Zalsabex.Broker.Api.PersistentTrackId _backing__Eldelin_Broker_Api_Track_persistenttrackid;
long? _backing__Eldelin_Broker_Api_TrackLite_roontrackid;
/// <summary>
/// ContentSource and Source are two separate MediaSource fields, filled by different cases (10 and
/// 58). A record can set one and leave the other at its reset value.
/// </summary>
Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_TrackLite_contentsource;
bool _backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported;
string _backing__Eldelin_Broker_Api_TrackLite_title;
string _backing__Eldelin_Broker_Api_TrackLite_filterkey;
string _backing__Eldelin_Broker_Api_TrackLite_sortkey;
bool _backing__Eldelin_Broker_Api_TrackLite_haslyrics;
bool _backing__Eldelin_Broker_Api_TrackLite_haslrc;
Zalsabex.Broker.Api.AlbumLite _backing__Eldelin_Broker_Api_TrackLite_album;
Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_TrackLite_tags;
Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit> _backing__Eldelin_Broker_Api_TrackLite_credits;
int _backing__Eldelin_Broker_Api_TrackLite_lengthseconds;
bool _backing__Eldelin_Broker_Api_TrackLite_ispick;
int _backing__Eldelin_Broker_Api_TrackLite_tracknumber;
int _backing__Eldelin_Broker_Api_TrackLite_medianumber;
double? _backing__Eldelin_Broker_Api_TrackLite_popularity;
bool _backing__Eldelin_Broker_Api_TrackLite_isplayable;
bool _backing__Eldelin_Broker_Api_TrackLite_isavailable;
bool _backing__Eldelin_Broker_Api_TrackLite_isidentified;
bool _backing__Eldelin_Broker_Api_TrackLite_isduplicate;
bool _backing__Eldelin_Broker_Api_TrackLite_ishidden;
bool _backing__Eldelin_Broker_Api_TrackLite_isdeleted;
bool _backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent;
long? _backing__Eldelin_Broker_Api_TrackLite_librarytrackid;
bool _backing__Eldelin_Broker_Api_TrackLite_isexportsupported;
bool _backing__Eldelin_Broker_Api_TrackLite_iscorrupt;
bool _backing__Eldelin_Broker_Api_TrackLite_islive;
double? _backing__Eldelin_Broker_Api_TrackLite_loudnessrange;
DateTime? _backing__Eldelin_Broker_Api_TrackLite_importdate;
/// <summary>
/// The two NullDate fields are filled by a CustomValues reader rather than a RemotingUtils
/// primitive; cases 38 and 39 in Populate read them.
/// </summary>
Zalsabex.NullDate _backing__Eldelin_Broker_Api_TrackLite_performancestartdate;
Zalsabex.NullDate _backing__Eldelin_Broker_Api_TrackLite_performanceenddate;
string _backing__Eldelin_Broker_Api_TrackLite_performancelocation;
long? _backing__Eldelin_Broker_Api_TrackLite_recordingid;
string _backing__Eldelin_Broker_Api_TrackLite_format;
string _backing__Eldelin_Broker_Api_TrackLite_fileformat;
int? _backing__Eldelin_Broker_Api_TrackLite_samplerate;
int? _backing__Eldelin_Broker_Api_TrackLite_bitdepth;
int? _backing__Eldelin_Broker_Api_TrackLite_channels;
string _backing__Eldelin_Broker_Api_TrackLite_sectionname;
string _backing__Eldelin_Broker_Api_TrackLite_partname;
Zalsabex.Broker.Api.PerformanceLite _backing__Eldelin_Broker_Api_TrackLite_performance;
/// <summary>
/// The five ProfileData fields are also decoded by CustomValues readers, each after a leading
/// integer that Populate reads and discards.
/// </summary>
Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_TrackLite_isfavorite;
Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_TrackLite_isbanned;
Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_TrackLite_islistenlater;
Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_TrackLite_playinfo;
Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> _backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated;
string _backing__Eldelin_Broker_Api_TrackLite_debugtype;
long _backing__Eldelin_Broker_Api_TrackBase_trackid;
Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_TrackBase_broker;
Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_TrackBase_source;
string _backing__Eldelin_Broker_Api_FolderItem_pathname;
long? _backing__Eldelin_Broker_Api_FolderItem_filesize;
int? _backing__Eldelin_Broker_Api_FolderItem_trackcount;
DateTime? _backing__Eldelin_Broker_Api_FolderItem_modificationtime;
DateTime? _backing__Eldelin_Broker_Api_FolderItem_addedtime;
Zalsabex.Broker.Api.ContentLocation _backing__Eldelin_Broker_Api_FolderItem_contentlocation;
/// <summary>
/// Returns every backing field to the value a fresh instance has: null for references and
/// nullables, false for flags, and 0 for ints, longs and enum-cast fields. Populate calls it before
/// applying an update, so any property the update leaves out reads as this default afterwards. A
/// field that is added to the class but not cleared here would keep its previous value across
/// updates.
/// </summary>
internal void Reset() {
this._backing__Eldelin_Broker_Api_Track_mediatitle = null;
this._backing__Eldelin_Broker_Api_Track_playlists = null;
this._backing__Eldelin_Broker_Api_Track_sourcetrackids = null;
this._backing__Eldelin_Broker_Api_Track_performancedetails = null;
this._backing__Eldelin_Broker_Api_Track_mqasamplerate = null;
this._backing__Eldelin_Broker_Api_Track_lossybitrate = null;
this._backing__Eldelin_Broker_Api_Track_istrackhidden = (bool)false;
this._backing__Eldelin_Broker_Api_Track_persistenttrackid = null;
this._backing__Eldelin_Broker_Api_TrackLite_roontrackid = null;
// Enum fields are reset to the value whose underlying number is 0, whichever named member that is.
this._backing__Eldelin_Broker_Api_TrackLite_contentsource = (Zalsabex.Broker.Api.MediaSource)0;
this._backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_title = null;
this._backing__Eldelin_Broker_Api_TrackLite_filterkey = null;
this._backing__Eldelin_Broker_Api_TrackLite_sortkey = null;
this._backing__Eldelin_Broker_Api_TrackLite_haslyrics = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_haslrc = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_album = null;
this._backing__Eldelin_Broker_Api_TrackLite_tags = null;
this._backing__Eldelin_Broker_Api_TrackLite_credits = null;
this._backing__Eldelin_Broker_Api_TrackLite_lengthseconds = (int)0;
this._backing__Eldelin_Broker_Api_TrackLite_ispick = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_tracknumber = (int)0;
this._backing__Eldelin_Broker_Api_TrackLite_medianumber = (int)0;
this._backing__Eldelin_Broker_Api_TrackLite_popularity = null;
this._backing__Eldelin_Broker_Api_TrackLite_isplayable = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_isavailable = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_isidentified = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_isduplicate = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_ishidden = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_isdeleted = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_librarytrackid = null;
this._backing__Eldelin_Broker_Api_TrackLite_isexportsupported = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_iscorrupt = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_islive = (bool)false;
this._backing__Eldelin_Broker_Api_TrackLite_loudnessrange = null;
this._backing__Eldelin_Broker_Api_TrackLite_importdate = null;
this._backing__Eldelin_Broker_Api_TrackLite_performancestartdate = null;
this._backing__Eldelin_Broker_Api_TrackLite_performanceenddate = null;
this._backing__Eldelin_Broker_Api_TrackLite_performancelocation = null;
this._backing__Eldelin_Broker_Api_TrackLite_recordingid = null;
this._backing__Eldelin_Broker_Api_TrackLite_format = null;
this._backing__Eldelin_Broker_Api_TrackLite_fileformat = null;
this._backing__Eldelin_Broker_Api_TrackLite_samplerate = null;
this._backing__Eldelin_Broker_Api_TrackLite_bitdepth = null;
this._backing__Eldelin_Broker_Api_TrackLite_channels = null;
this._backing__Eldelin_Broker_Api_TrackLite_sectionname = null;
this._backing__Eldelin_Broker_Api_TrackLite_partname = null;
this._backing__Eldelin_Broker_Api_TrackLite_performance = null;
this._backing__Eldelin_Broker_Api_TrackLite_isfavorite = null;
this._backing__Eldelin_Broker_Api_TrackLite_isbanned = null;
this._backing__Eldelin_Broker_Api_TrackLite_islistenlater = null;
this._backing__Eldelin_Broker_Api_TrackLite_playinfo = null;
this._backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated = null;
this._backing__Eldelin_Broker_Api_TrackLite_debugtype = null;
// TrackId is a plain long, so after Reset, or when a record leaves it out, the getter returns 0
// rather than null.
this._backing__Eldelin_Broker_Api_TrackBase_trackid = 0L;
this._backing__Eldelin_Broker_Api_TrackBase_broker = null;
this._backing__Eldelin_Broker_Api_TrackBase_source = (Zalsabex.Broker.Api.MediaSource)0;
this._backing__Eldelin_Broker_Api_FolderItem_pathname = null;
this._backing__Eldelin_Broker_Api_FolderItem_filesize = null;
this._backing__Eldelin_Broker_Api_FolderItem_trackcount = null;
this._backing__Eldelin_Broker_Api_FolderItem_modificationtime = null;
this._backing__Eldelin_Broker_Api_FolderItem_addedtime = null;
this._backing__Eldelin_Broker_Api_FolderItem_contentlocation = null;
}
/// <summary>
/// Decodes one record from r starting at pos and moves pos past it, including the terminating zero.
/// props maps each wire tag to a PropertyMapping whose LocalId picks the field. With initial true,
/// values are written over the current fields and no event is raised. With initial false, the
/// object is cleared first and Changed fires once the loop ends.
/// </summary>
internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
// The barrier call comes before Reset, so it precedes every field write of this update. Reset then
// turns the incoming record into a full replacement. For example, if the proxy holds title A and
// track number 3 and an update carries only title B, afterwards the title is B and the track
// number is 0.
if(!(initial)) {
this.WriteBarrier(false);
this.Reset();
}
int k;
// The loop condition both reads the next tag and tests it, and 0 is the end marker, so no property
// can use wire tag 0. For example, bytes that encode tag 5, then a string, then 0, where
// props[5].LocalId is 12, set only the title and leave pos just after the 0.
while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos))!=(int)0) {
// k indexes props directly, so a tag must lie between 0 and props.Length minus one. A larger or
// negative value throws IndexOutOfRangeException before any field is touched for it.
Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
// The switch tests the mapping's LocalId, not the wire tag. The sender's numbering can therefore
// differ from these case numbers as long as props translates between them.
switch(p.LocalId) {
case (int)1:
// Each case must consume exactly the bytes of its value, because the next tag is read from
// wherever pos ends up. A reader of the wrong kind would misalign every field that follows in the
// record.
this._backing__Eldelin_Broker_Api_Track_mediatitle = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)2:
// Object values are produced by the context's GetObject and cast to the field type. A non-null
// object of any other type makes the cast throw InvalidCastException and abandons the rest of the
// record.
this._backing__Eldelin_Broker_Api_Track_playlists = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(r,ref pos);
break;
case (int)3:
this._backing__Eldelin_Broker_Api_Track_sourcetrackids = (Zalsabex.Broker.Api.DataList<long>)_cx.GetObject(r,ref pos);
break;
case (int)4:
this._backing__Eldelin_Broker_Api_Track_performancedetails = (Zalsabex.Broker.Api.Performance)_cx.GetObject(r,ref pos);
break;
case (int)5:
// Optional readers return a nullable value, so the field can legitimately become null here, not
// only through Reset.
this._backing__Eldelin_Broker_Api_Track_mqasamplerate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r,ref pos);
break;
case (int)6:
this._backing__Eldelin_Broker_Api_Track_lossybitrate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r,ref pos);
break;
case (int)7:
this._backing__Eldelin_Broker_Api_Track_istrackhidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)8:
this._backing__Eldelin_Broker_Api_Track_persistenttrackid = (Zalsabex.Broker.Api.PersistentTrackId)_cx.GetObject(r,ref pos);
break;
// The wire field is named roontrackid but is exposed as ZalsabexTrackId below.
case (int)9:
this._backing__Eldelin_Broker_Api_TrackLite_roontrackid = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r,ref pos);
break;
case (int)10:
// The enum is read as a plain integer and cast without a range check, so an integer that matches
// no named member is stored unchanged.
this._backing__Eldelin_Broker_Api_TrackLite_contentsource = (Zalsabex.Broker.Api.MediaSource)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
break;
case (int)11:
this._backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)12:
this._backing__Eldelin_Broker_Api_TrackLite_title = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)13:
this._backing__Eldelin_Broker_Api_TrackLite_filterkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)14:
this._backing__Eldelin_Broker_Api_TrackLite_sortkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)15:
this._backing__Eldelin_Broker_Api_TrackLite_haslyrics = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)16:
this._backing__Eldelin_Broker_Api_TrackLite_haslrc = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)17:
this._backing__Eldelin_Broker_Api_TrackLite_album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r,ref pos);
break;
case (int)18:
this._backing__Eldelin_Broker_Api_TrackLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)_cx.GetObject(r,ref pos);
break;
case (int)19:
this._backing__Eldelin_Broker_Api_TrackLite_credits = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit>)_cx.GetObject(r,ref pos);
break;
case (int)20:
this._backing__Eldelin_Broker_Api_TrackLite_lengthseconds = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
break;
case (int)21:
this._backing__Eldelin_Broker_Api_TrackLite_ispick = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)22:
this._backing__Eldelin_Broker_Api_TrackLite_tracknumber = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
break;
case (int)23:
this._backing__Eldelin_Broker_Api_TrackLite_medianumber = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
break;
case (int)24:
this._backing__Eldelin_Broker_Api_TrackLite_popularity = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r,ref pos);
break;
case (int)25:
this._backing__Eldelin_Broker_Api_TrackLite_isplayable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)26:
this._backing__Eldelin_Broker_Api_TrackLite_isavailable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)27:
this._backing__Eldelin_Broker_Api_TrackLite_isidentified = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)28:
this._backing__Eldelin_Broker_Api_TrackLite_isduplicate = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)29:
this._backing__Eldelin_Broker_Api_TrackLite_ishidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)30:
this._backing__Eldelin_Broker_Api_TrackLite_isdeleted = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)31:
this._backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)32:
this._backing__Eldelin_Broker_Api_TrackLite_librarytrackid = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r,ref pos);
break;
case (int)33:
this._backing__Eldelin_Broker_Api_TrackLite_isexportsupported = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)34:
this._backing__Eldelin_Broker_Api_TrackLite_iscorrupt = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)35:
this._backing__Eldelin_Broker_Api_TrackLite_islive = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r,ref pos);
break;
case (int)36:
this._backing__Eldelin_Broker_Api_TrackLite_loudnessrange = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r,ref pos);
break;
case (int)37:
this._backing__Eldelin_Broker_Api_TrackLite_importdate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDateTime(r,ref pos);
break;
case (int)38:
// The leading integer is read only to move pos past it, and its value is ignored. The NullDate
// reader then starts on the bytes that follow. Without this call that reader would start one value
// too early.
Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
this._backing__Eldelin_Broker_Api_TrackLite_performancestartdate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r,ref pos);
break;
case (int)39:
Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
this._backing__Eldelin_Broker_Api_TrackLite_performanceenddate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r,ref pos);
break;
case (int)40:
this._backing__Eldelin_Broker_Api_TrackLite_performancelocation = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)41:
this._backing__Eldelin_Broker_Api_TrackLite_recordingid = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r,ref pos);
break;
case (int)42:
this._backing__Eldelin_Broker_Api_TrackLite_format = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)43:
this._backing__Eldelin_Broker_Api_TrackLite_fileformat = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)44:
this._backing__Eldelin_Broker_Api_TrackLite_samplerate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r,ref pos);
break;
case (int)45:
this._backing__Eldelin_Broker_Api_TrackLite_bitdepth = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r,ref pos);
break;
case (int)46:
this._backing__Eldelin_Broker_Api_TrackLite_channels = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r,ref pos);
break;
case (int)47:
this._backing__Eldelin_Broker_Api_TrackLite_sectionname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)48:
this._backing__Eldelin_Broker_Api_TrackLite_partname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)49:
this._backing__Eldelin_Broker_Api_TrackLite_performance = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(r,ref pos);
break;
case (int)50:
// Cases 50 to 54 follow the same pattern: discard one integer, then let the matching CustomValues
// reader decode the ProfileData value.
Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
this._backing__Eldelin_Broker_Api_TrackLite_isfavorite = CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.Read(r,ref pos);
break;
case (int)51:
Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
this._backing__Eldelin_Broker_Api_TrackLite_isbanned = CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.Read(r,ref pos);
break;
case (int)52:
Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
this._backing__Eldelin_Broker_Api_TrackLite_islistenlater = CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.Read(r,ref pos);
break;
case (int)53:
Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
this._backing__Eldelin_Broker_Api_TrackLite_playinfo = CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue.Read(r,ref pos);
break;
case (int)54:
Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
this._backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated = CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue.Read(r,ref pos);
break;
case (int)55:
this._backing__Eldelin_Broker_Api_TrackLite_debugtype = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)56:
// The track id uses the non-optional ReadLong, which matches its plain long field.
this._backing__Eldelin_Broker_Api_TrackBase_trackid = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r,ref pos);
break;
case (int)57:
this._backing__Eldelin_Broker_Api_TrackBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r,ref pos);
break;
case (int)58:
this._backing__Eldelin_Broker_Api_TrackBase_source = (Zalsabex.Broker.Api.MediaSource)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
break;
case (int)59:
this._backing__Eldelin_Broker_Api_FolderItem_pathname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r,ref pos);
break;
case (int)60:
this._backing__Eldelin_Broker_Api_FolderItem_filesize = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r,ref pos);
break;
case (int)61:
this._backing__Eldelin_Broker_Api_FolderItem_trackcount = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r,ref pos);
break;
case (int)62:
this._backing__Eldelin_Broker_Api_FolderItem_modificationtime = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDateTime(r,ref pos);
break;
case (int)63:
this._backing__Eldelin_Broker_Api_FolderItem_addedtime = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDateTime(r,ref pos);
break;
case (int)64:
this._backing__Eldelin_Broker_Api_FolderItem_contentlocation = (Zalsabex.Broker.Api.ContentLocation)_cx.GetObject(r,ref pos);
break;
// Any LocalId outside 1 to 64 goes to the mapping's Skip along with r and pos. That lets the loop
// continue with the next tag without storing the value.
default:
p.Skip(r,ref pos);
break;
}
}
// Only updates raise Changed, and only after every field of the record has been stored, so
// handlers see the complete new snapshot. The first population is silent. Each handler receives
// this proxy cast to TrackLite.
if(!(initial)) {
FireEvent<System.Action<Zalsabex.Broker.Api.TrackLite>>(Eldelin_Broker_Api_TrackLite_ChangedEvent,(h)=>h((Zalsabex.Broker.Api.TrackLite)this));
}
}
/// <summary>
/// This type handles no per-object events: every event id ends in MissingEventException, and the
/// exception message carries the id.
/// </summary>
void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos) {
switch(eid) {
default:
throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
}
}
/// <summary>
/// One static Event instance is created for the whole type. It is passed to the base-class
/// AddHandler, RemoveHandler and FireEvent calls as the identity of the Changed event.
/// </summary>
private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.TrackLite>> Eldelin_Broker_Api_TrackLite_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.TrackLite>>();
/// <summary>
/// Handlers attached here run only when Populate applies a non-initial update, never for the first
/// population.
/// </summary>
event System.Action<Zalsabex.Broker.Api.TrackLite> Zalsabex.Broker.Api.TrackLite.Changed {
add {
base.AddHandler<System.Action<Zalsabex.Broker.Api.TrackLite>>(Eldelin_Broker_Api_TrackLite_ChangedEvent,value);
}
remove {
base.RemoveHandler<System.Action<Zalsabex.Broker.Api.TrackLite>>(Eldelin_Broker_Api_TrackLite_ChangedEvent,value);
}
}
/// <summary>
/// Always throws RemotingException, whatever the profile id. This proxy answers no call that must
/// return a value synchronously, so callers have to use the API's asynchronous form with result
/// callbacks.
/// </summary>
bool Zalsabex.Broker.Api.ListenLaterLite.GetIsListenLater(System.Guid profileid) {
throw new Zalsabex.Broker.Remoting.RemotingException("Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks");
}
/// <summary>
/// Every getter from here to the end has the same shape: base.Read gets a lambda that picks one
/// backing field from h. That field holds what the latest Populate stored, or its Reset default if
/// the latest record left it out.
/// </summary>
string Zalsabex.Broker.Api.Track.MediaTitle {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_mediatitle);
}
}
Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist> Zalsabex.Broker.Api.Track.Playlists {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_playlists);
}
}
Zalsabex.Broker.Api.DataList<long> Zalsabex.Broker.Api.Track.SourceTrackIds {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_sourcetrackids);
}
}
Zalsabex.Broker.Api.Performance Zalsabex.Broker.Api.Track.PerformanceDetails {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_performancedetails);
}
}
int? Zalsabex.Broker.Api.Track.MQASampleRate {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_mqasamplerate);
}
}
int? Zalsabex.Broker.Api.Track.LossyBitRate {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_lossybitrate);
}
}
bool Zalsabex.Broker.Api.Track.IsTrackHidden {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_istrackhidden);
}
}
Zalsabex.Broker.Api.PersistentTrackId Zalsabex.Broker.Api.Track.PersistentTrackId {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_Track_persistenttrackid);
}
}
/// <summary>
/// Returns null when the latest non-initial record had no tag for this value, because Reset clears
/// it to null first.
/// </summary>
long? Zalsabex.Broker.Api.TrackLite.ZalsabexTrackId {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_roontrackid);
}
}
Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.TrackLite.ContentSource {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_contentsource);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsDownloadSupported {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isdownloadsupported);
}
}
string Zalsabex.Broker.Api.TrackLite.Title {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_title);
}
}
string Zalsabex.Broker.Api.TrackLite.FilterKey {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_filterkey);
}
}
string Zalsabex.Broker.Api.TrackLite.SortKey {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_sortkey);
}
}
bool Zalsabex.Broker.Api.TrackLite.HasLyrics {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_haslyrics);
}
}
bool Zalsabex.Broker.Api.TrackLite.HasLRC {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_haslrc);
}
}
Zalsabex.Broker.Api.AlbumLite Zalsabex.Broker.Api.TrackLite.Album {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_album);
}
}
Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TrackLite.Tags {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_tags);
}
}
Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit> Zalsabex.Broker.Api.TrackLite.Credits {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_credits);
}
}
/// <summary>
/// LengthSeconds is not nullable, so an omitted length reads as 0 seconds and cannot be told apart
/// from a 0 that was actually sent.
/// </summary>
int Zalsabex.Broker.Api.TrackLite.LengthSeconds {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_lengthseconds);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsPick {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_ispick);
}
}
int Zalsabex.Broker.Api.TrackLite.TrackNumber {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_tracknumber);
}
}
int Zalsabex.Broker.Api.TrackLite.MediaNumber {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_medianumber);
}
}
double? Zalsabex.Broker.Api.TrackLite.Popularity {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_popularity);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsPlayable {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isplayable);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsAvailable {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isavailable);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsIdentified {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isidentified);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsDuplicate {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isduplicate);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsHidden {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_ishidden);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsDeleted {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isdeleted);
}
}
bool Zalsabex.Broker.Api.TrackLite.ContainsExplicitContent {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_containsexplicitcontent);
}
}
long? Zalsabex.Broker.Api.TrackLite.LibraryTrackId {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_librarytrackid);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsExportSupported {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isexportsupported);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsCorrupt {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_iscorrupt);
}
}
bool Zalsabex.Broker.Api.TrackLite.IsLive {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_islive);
}
}
double? Zalsabex.Broker.Api.TrackLite.LoudnessRange {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_loudnessrange);
}
}
DateTime? Zalsabex.Broker.Api.TrackLite.ImportDate {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_importdate);
}
}
/// <summary>
/// Both performance dates return the NullDate values decoded by the custom reader in cases 38 and
/// 39, or null after Reset.
/// </summary>
Zalsabex.NullDate Zalsabex.Broker.Api.TrackLite.PerformanceStartDate {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_performancestartdate);
}
}
Zalsabex.NullDate Zalsabex.Broker.Api.TrackLite.PerformanceEndDate {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_performanceenddate);
}
}
string Zalsabex.Broker.Api.TrackLite.PerformanceLocation {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_performancelocation);
}
}
long? Zalsabex.Broker.Api.TrackLite.RecordingId {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_recordingid);
}
}
string Zalsabex.Broker.Api.TrackLite.Format {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_format);
}
}
string Zalsabex.Broker.Api.TrackLite.FileFormat {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_fileformat);
}
}
int? Zalsabex.Broker.Api.TrackLite.SampleRate {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_samplerate);
}
}
int? Zalsabex.Broker.Api.TrackLite.BitDepth {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_bitdepth);
}
}
int? Zalsabex.Broker.Api.TrackLite.Channels {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_channels);
}
}
string Zalsabex.Broker.Api.TrackLite.SectionName {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_sectionname);
}
}
string Zalsabex.Broker.Api.TrackLite.PartName {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_partname);
}
}
Zalsabex.Broker.Api.PerformanceLite Zalsabex.Broker.Api.TrackLite.Performance {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_performance);
}
}
/// <summary>
/// The ProfileData getters return the decoded container itself; nothing in this proxy selects the
/// entry for a particular profile.
/// </summary>
Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.TrackLite.IsFavorite {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isfavorite);
}
}
Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.TrackLite.IsBanned {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_isbanned);
}
}
Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.TrackLite.IsListenLater {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_islistenlater);
}
}
Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.TrackLite.PlayInfo {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_playinfo);
}
}
Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo> Zalsabex.Broker.Api.TrackLite.PlayInfoAggregated {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_playinfoaggregated);
}
}
string Zalsabex.Broker.Api.TrackLite.DebugType {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackLite_debugtype);
}
}
/// <summary>
/// Reads as 0 until a record carries case 56, and again after any update that leaves it out.
/// </summary>
long Zalsabex.Broker.Api.TrackBase.TrackId {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackBase_trackid);
}
}
Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.TrackBase.Broker {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackBase_broker);
}
}
Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.TrackBase.Source {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_TrackBase_source);
}
}
/// <summary>
/// The FolderItem values come from cases 59 to 64. Because all six fields are references or
/// nullables, each reads as null whenever the latest record left it out.
/// </summary>
string Zalsabex.Broker.Api.FolderItem.PathName {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_FolderItem_pathname);
}
}
long? Zalsabex.Broker.Api.FolderItem.FileSize {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_FolderItem_filesize);
}
}
int? Zalsabex.Broker.Api.FolderItem.TrackCount {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_FolderItem_trackcount);
}
}
DateTime? Zalsabex.Broker.Api.FolderItem.ModificationTime {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_FolderItem_modificationtime);
}
}
DateTime? Zalsabex.Broker.Api.FolderItem.AddedTime {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_FolderItem_addedtime);
}
}
/// <summary>
/// ContentLocation is an object decoded by GetObject in case 64, like the album and broker fields,
/// so it is shared rather than duplicated when Copy clones the proxy.
/// </summary>
Zalsabex.Broker.Api.ContentLocation Zalsabex.Broker.Api.FolderItem.ContentLocation {
get{
return base.Read(h=>h._backing__Eldelin_Broker_Api_FolderItem_contentlocation);
}
}
}
