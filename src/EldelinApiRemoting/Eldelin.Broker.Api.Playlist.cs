using System;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Image = Zalsabex.Broker.Api.Image;
using Profile = Zalsabex.Broker.Api.Profile;

/// <summary>
/// All Playlist and PlaylistBase members are implemented explicitly, so they are reachable only
/// through those interface types and not on a variable typed as this class.
/// </summary>
public class Eldelin_Broker_Api_Playlist_Proxy : SharedObject<Eldelin_Broker_Api_Playlist_Proxy,RemotingThread>,IReferenceTypeProxy,Playlist,PlaylistBase
{
    /// <summary>
    /// Static, so one Changed handler list is shared by every proxy instance; handlers tell
    /// playlists apart by the Playlist argument, which is the proxy that fired.
    /// </summary>
    private static Event<Action<Playlist>> Playlist_ChangedEvent=new Event<Action<Playlist>>();
    /// <summary>
    /// Also static and shared by all instances; it is raised from NotifyEvent rather than from
    /// Populate.
    /// </summary>
    private static Event<Action<Playlist>> Playlist_DeletedEvent=new Event<Action<Playlist>>();

    /// <summary>
    /// Context used for every decode (GetObject), encode (PutObject) and remote call; it is set
    /// once in the constructor and is carried into clones made by Copy.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Remote object id, passed as the target of every CallMethod and exposed through
    /// IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Each backing field from here down holds one property value as last decoded by Populate,
    /// keyed by the LocalId in its switch case; Reset returns each to its default.
    /// </summary>
    string _backing__Eldelin_Broker_Api_Playlist_name;

    string _backing__Eldelin_Broker_Api_Playlist_sortkey;

    PlaylistType _backing__Eldelin_Broker_Api_Playlist_type;

    bool _backing__Eldelin_Broker_Api_Playlist_isreadonly;

    bool _backing__Eldelin_Broker_Api_Playlist_isdeletable;

    /// <summary>
    /// Nullable counts are null after Reset or whenever the stream delivers no value for them, so
    /// callers must not read null as zero.
    /// </summary>
    int? _backing__Eldelin_Broker_Api_Playlist_itemcount;

    string _backing__Eldelin_Broker_Api_Playlist_description;

    string _backing__Eldelin_Broker_Api_Playlist_externallink;

    string _backing__Eldelin_Broker_Api_Playlist_curatedby;

    /// <summary>
    /// List- and object-valued fields are decoded by _cx.GetObject and cast; an object of another
    /// type fails with InvalidCastException during decoding, while a null passes the cast.
    /// </summary>
    DataList<string> _backing__Eldelin_Broker_Api_Playlist_genres;

    Profile _backing__Eldelin_Broker_Api_Playlist_profile;

    DateTime? _backing__Eldelin_Broker_Api_Playlist_modificationtime;

    Guid? _backing__Eldelin_Broker_Api_Playlist_locationid;

    bool _backing__Eldelin_Broker_Api_Playlist_isexportsupported;

    bool _backing__Eldelin_Broker_Api_Playlist_isdownloadsupported;

    bool _backing__Eldelin_Broker_Api_Playlist_containslibraryitems;

    int? _backing__Eldelin_Broker_Api_Playlist_albumcount;

    int? _backing__Eldelin_Broker_Api_Playlist_mainperformercount;

    int? _backing__Eldelin_Broker_Api_Playlist_trackcount;

    int? _backing__Eldelin_Broker_Api_Playlist_lengthseconds;

    DataList<Image> _backing__Eldelin_Broker_Api_Playlist_images;

    bool _backing__Eldelin_Broker_Api_Playlist_isavailable;

    bool _backing__Eldelin_Broker_Api_Playlist_isplayable;

    DataList<TagLite> _backing__Eldelin_Broker_Api_Playlist_tags;

    DataList<string> _backing__Eldelin_Broker_Api_Playlist_sampleartistnames;

    Sooid? _backing__Eldelin_Broker_Api_Playlist_playlistfolderid;

    bool _backing__Eldelin_Broker_Api_Playlist_hasunplayableitems;

    PlaylistImproverHelper _backing__Eldelin_Broker_Api_Playlist_improverhelper;

    bool _backing__Eldelin_Broker_Api_Playlist_isimproveractive;

    AlbumQueryCriteria _backing__Eldelin_Broker_Api_Playlist_albumcriteria;

    TrackQueryCriteria _backing__Eldelin_Broker_Api_Playlist_trackcriteria;

    bool _backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsquery;

    bool _backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsqueryv2;

    /// <summary>
    /// The PlaylistBase fields use LocalIds 34 to 36; playlistid is a non-nullable Sooid, so Reset
    /// sets it to default(Sooid) instead of null.
    /// </summary>
    Sooid _backing__Eldelin_Broker_Api_PlaylistBase_playlistid;

    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_PlaylistBase_broker;

    MediaSource _backing__Eldelin_Broker_Api_PlaylistBase_source;
    /// <summary>
    /// The cover image uses LocalId 37, the last explicit case in Populate, and Reset clears it
    /// like the other fields.
    /// </summary>
    Image _backing__Eldelin_Broker_Api_Playlist_coverimage;

    /// <summary>
    /// Stores only the context and object id; every property stays at its default until Populate
    /// fills it.
    /// </summary>
    internal Eldelin_Broker_Api_Playlist_Proxy(IRemotingContext cx,long oid)
    {
        this._cx=cx;
        this._oid=oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: value fields are duplicated, but reference fields such
    /// as the DataList, Image and criteria objects are shared between the original and the clone.
    /// </summary>
    protected override Eldelin_Broker_Api_Playlist_Proxy Copy()
    {
        var h=(Eldelin_Broker_Api_Playlist_Proxy)MemberwiseClone();
        return h;
    }

    /// <summary>
    /// These two members expose the context and id only through IReferenceTypeProxy, so code
    /// holding a Playlist reference does not see them.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context { get { return this._cx; } }
    long IReferenceTypeProxy.ObjectId { get { return this._oid; } }

    /// <summary>
    /// Clears every cached property, but leaves _cx and _oid untouched so the proxy keeps its
    /// identity. A new property needs a line here, a case in Populate and a getter, or stale values
    /// survive updates.
    /// </summary>
    internal void Reset()
    {
        this._backing__Eldelin_Broker_Api_Playlist_name=null; 
        this._backing__Eldelin_Broker_Api_Playlist_sortkey=null; 
        this._backing__Eldelin_Broker_Api_Playlist_type=default(PlaylistType); 
        this._backing__Eldelin_Broker_Api_Playlist_isreadonly=false; 
        this._backing__Eldelin_Broker_Api_Playlist_isdeletable=false; 
        this._backing__Eldelin_Broker_Api_Playlist_itemcount=null; 
        this._backing__Eldelin_Broker_Api_Playlist_description=null; 
        this._backing__Eldelin_Broker_Api_Playlist_externallink=null; 
        this._backing__Eldelin_Broker_Api_Playlist_curatedby=null; 
        this._backing__Eldelin_Broker_Api_Playlist_genres=null; 
        this._backing__Eldelin_Broker_Api_Playlist_profile=null; 
        this._backing__Eldelin_Broker_Api_Playlist_modificationtime=null; 
        this._backing__Eldelin_Broker_Api_Playlist_locationid=null; 
        this._backing__Eldelin_Broker_Api_Playlist_isexportsupported=false; 
        this._backing__Eldelin_Broker_Api_Playlist_isdownloadsupported=false; 
        this._backing__Eldelin_Broker_Api_Playlist_containslibraryitems=false; 
        this._backing__Eldelin_Broker_Api_Playlist_albumcount=null; 
        this._backing__Eldelin_Broker_Api_Playlist_mainperformercount=null; 
        this._backing__Eldelin_Broker_Api_Playlist_trackcount=null; 
        this._backing__Eldelin_Broker_Api_Playlist_lengthseconds=null; 
        this._backing__Eldelin_Broker_Api_Playlist_images=null; 
        this._backing__Eldelin_Broker_Api_Playlist_isavailable=false; 
        this._backing__Eldelin_Broker_Api_Playlist_isplayable=false; 
        this._backing__Eldelin_Broker_Api_Playlist_tags=null; 
        this._backing__Eldelin_Broker_Api_Playlist_sampleartistnames=null; 
        this._backing__Eldelin_Broker_Api_Playlist_playlistfolderid=null; 
        this._backing__Eldelin_Broker_Api_Playlist_hasunplayableitems=false; 
        this._backing__Eldelin_Broker_Api_Playlist_improverhelper=null; 
        this._backing__Eldelin_Broker_Api_Playlist_isimproveractive=false; 
        this._backing__Eldelin_Broker_Api_Playlist_albumcriteria=null; 
        this._backing__Eldelin_Broker_Api_Playlist_trackcriteria=null; 
        this._backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsquery=false; 
        this._backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsqueryv2=false; 
        this._backing__Eldelin_Broker_Api_PlaylistBase_playlistid=default(Sooid); 
        this._backing__Eldelin_Broker_Api_PlaylistBase_broker=null; 
        this._backing__Eldelin_Broker_Api_PlaylistBase_source=default(MediaSource); 
        this._backing__Eldelin_Broker_Api_Playlist_coverimage = null;
    }

    /// <summary>
    /// Decodes properties from r starting at pos and leaves pos just past the terminating zero key.
    /// The initial flag decides whether the proxy is a fresh fill or an update of an existing one.
    /// </summary>
    internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos)
    {
        // On an update, WriteBarrier runs first and Reset follows, so a property missing from the
        // new stream ends up at its default instead of keeping its old value.
        if (!initial)
        {
            this.WriteBarrier(false);
            this.Reset();
        }

        for (;;)
        {
            // Each entry starts with a flexible-length key; key 0 ends the list, so a stream
            // holding only 0 leaves every field as Reset or the constructor left it.
            var k=RemotingUtils.ReadFlexInt(r,ref pos);
            if (k==0) break;

            // The key indexes the mapping table directly. props[0] is never reached because 0 ends
            // the loop, and a key at or past props.Length throws IndexOutOfRangeException.
            var p=props[k];

            // The switch uses the mapping's LocalId, not the wire key. For example, if
            // props[5].LocalId is 1, key 5 fills the name field.
            switch (p.LocalId)
            {
                case 1:
                    this._backing__Eldelin_Broker_Api_Playlist_name=RemotingUtils.ReadString(r,ref pos);
                    break;

                case 2:
                    this._backing__Eldelin_Broker_Api_Playlist_sortkey=RemotingUtils.ReadString(r,ref pos);
                    break;

                case 3:
                    // Enum values arrive as plain integers; the cast does not check that the
                    // number is a defined PlaylistType member.
                    this._backing__Eldelin_Broker_Api_Playlist_type=(PlaylistType)RemotingUtils.ReadInteger(r,ref pos);
                    break;

                case 4:
                    this._backing__Eldelin_Broker_Api_Playlist_isreadonly=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 5:
                    this._backing__Eldelin_Broker_Api_Playlist_isdeletable=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 6:
                    this._backing__Eldelin_Broker_Api_Playlist_itemcount=RemotingUtils.ReadOptionalInteger(r,ref pos);
                    break;

                case 7:
                    this._backing__Eldelin_Broker_Api_Playlist_description=RemotingUtils.ReadString(r,ref pos);
                    break;

                case 8:
                    this._backing__Eldelin_Broker_Api_Playlist_externallink=RemotingUtils.ReadString(r,ref pos);
                    break;

                case 9:
                    this._backing__Eldelin_Broker_Api_Playlist_curatedby=RemotingUtils.ReadString(r,ref pos);
                    break;

                case 10:
                    // Nested objects are read through the context rather than RemotingUtils, so
                    // they are decoded by the same context that owns this proxy.
                    this._backing__Eldelin_Broker_Api_Playlist_genres=(DataList<string>)this._cx.GetObject(r,ref pos);
                    break;

                case 11:
                    this._backing__Eldelin_Broker_Api_Playlist_profile=(Profile)this._cx.GetObject(r,ref pos);
                    break;

                case 12:
                    this._backing__Eldelin_Broker_Api_Playlist_modificationtime=RemotingUtils.ReadOptionalDateTime(r,ref pos);
                    break;

                case 13:
                    this._backing__Eldelin_Broker_Api_Playlist_locationid=RemotingUtils.ReadOptionalGuid(r,ref pos);
                    break;

                case 14:
                    this._backing__Eldelin_Broker_Api_Playlist_isexportsupported=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 15:
                    this._backing__Eldelin_Broker_Api_Playlist_isdownloadsupported=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 16:
                    this._backing__Eldelin_Broker_Api_Playlist_containslibraryitems=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 17:
                    this._backing__Eldelin_Broker_Api_Playlist_albumcount=RemotingUtils.ReadOptionalInteger(r,ref pos);
                    break;

                case 18:
                    this._backing__Eldelin_Broker_Api_Playlist_mainperformercount=RemotingUtils.ReadOptionalInteger(r,ref pos);
                    break;

                case 19:
                    this._backing__Eldelin_Broker_Api_Playlist_trackcount=RemotingUtils.ReadOptionalInteger(r,ref pos);
                    break;

                case 20:
                    this._backing__Eldelin_Broker_Api_Playlist_lengthseconds=RemotingUtils.ReadOptionalInteger(r,ref pos);
                    break;

                case 21:
                    this._backing__Eldelin_Broker_Api_Playlist_images=(DataList<Image>)this._cx.GetObject(r,ref pos);
                    break;

                case 22:
                    this._backing__Eldelin_Broker_Api_Playlist_isavailable=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 23:
                    this._backing__Eldelin_Broker_Api_Playlist_isplayable=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 24:
                    this._backing__Eldelin_Broker_Api_Playlist_tags=(DataList<TagLite>)this._cx.GetObject(r,ref pos);
                    break;

                case 25:
                    this._backing__Eldelin_Broker_Api_Playlist_sampleartistnames=(DataList<string>)this._cx.GetObject(r,ref pos);
                    break;

                case 26:
                    // Unlike playlistid in case 34, the folder id is read as an optional Sooid and
                    // may be null.
                    this._backing__Eldelin_Broker_Api_Playlist_playlistfolderid=RemotingUtils.ReadOptionalSooid(r,ref pos);
                    break;

                case 27:
                    this._backing__Eldelin_Broker_Api_Playlist_hasunplayableitems=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 28:
                    this._backing__Eldelin_Broker_Api_Playlist_improverhelper=(PlaylistImproverHelper)this._cx.GetObject(r,ref pos);
                    break;

                case 29:
                    this._backing__Eldelin_Broker_Api_Playlist_isimproveractive=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 30:
                    this._backing__Eldelin_Broker_Api_Playlist_albumcriteria=(AlbumQueryCriteria)this._cx.GetObject(r,ref pos);
                    break;

                case 31:
                    this._backing__Eldelin_Broker_Api_Playlist_trackcriteria=(TrackQueryCriteria)this._cx.GetObject(r,ref pos);
                    break;

                case 32:
                    this._backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsquery=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 33:
                    this._backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsqueryv2=RemotingUtils.ReadBoolean(r,ref pos);
                    break;

                case 34:
                    this._backing__Eldelin_Broker_Api_PlaylistBase_playlistid=RemotingUtils.ReadSooid(r,ref pos);
                    break;

                case 35:
                    this._backing__Eldelin_Broker_Api_PlaylistBase_broker=(Zalsabex.Broker.Api.Broker)this._cx.GetObject(r,ref pos);
                    break;

                case 36:
                    // The media source is decoded like the playlist type, as an integer cast to
                    // the enum with no range check.
                    this._backing__Eldelin_Broker_Api_PlaylistBase_source=(MediaSource)RemotingUtils.ReadInteger(r,ref pos);
                    break;

                case 37:
                    this._backing__Eldelin_Broker_Api_Playlist_coverimage = (Image)_cx.GetObject(r, ref pos);
                    break;
                // Any LocalId without a case is skipped through its mapping, so pos still moves
                // past the value and the following keys stay aligned.
                default:
                    p.Skip(r,ref pos);
                    break;
            }
        }

        // Changed fires only for updates and only after every field is decoded, so handlers see
        // the complete new state; the first fill raises nothing.
        if (!initial)
        {
            FireEvent(Playlist_ChangedEvent,h => h(this));
        }
    }

    /// <summary>
    /// Dispatches incoming events by id; neither r nor pos is read here.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos)
    {
        switch (eid)
        {
            case 146:
                FireEvent(Playlist_DeletedEvent,h => h(this));
                break;

            default:
                // Any id other than 146 throws rather than being ignored.
                throw new MissingEventException("unknown event id: "+eid);
        }
    }

    /// <summary>
    /// Both event accessors route to the static handler lists, so subscribing through one proxy
    /// also receives the Changed events fired by every other proxy.
    /// </summary>
    event Action<Playlist> Playlist.Changed { add { AddHandler(Playlist_ChangedEvent,value); } remove { RemoveHandler(Playlist_ChangedEvent,value); } }

    event Action<Playlist> Playlist.Deleted { add { AddHandler(Playlist_DeletedEvent,value); } remove { RemoveHandler(Playlist_DeletedEvent,value); } }

    /// <summary>
    /// Sends the profile id, the criteria and the query parameters to remote method 841 and
    /// delivers the decoded VirtualPlaylistItemQuery, or the failure, to cb_result.
    /// </summary>
    void Playlist.VirtualItemsQuery(Sooid profileid,PlaylistItemQueryCriteria criteria,VirtualQueryParameters queryparams,ResultCallback<VirtualPlaylistItemQuery> cb_result)
    {
        // Argument copies captured by the lambda passed to Post.
        var self=this;
        var profileid_=profileid;
        var criteria_=criteria;
        var queryparams_=queryparams;
        var cb_result_=cb_result;

        // clientcx is the context that each callback is posted back to, so cb_result runs there
        // and not on the thread that receives the reply.
        Post(clientcx =>
        {
            using (var z=new MemoryStream())
            {
                // The argument order written here (Sooid, criteria, parameters) is the order the
                // remote side reads them in; changing it breaks the call.
                RemotingUtils.WriteSooid(profileid_,z);
                self._cx.PutObject(criteria_,z,false);
                self._cx.PutObject(queryparams_,z,false);
                // ToArray copies the buffer before the using block disposes the stream; 841 is the
                // remote method number.
                _cx.CallMethod(this._oid,841,z.ToArray(),result =>
                {
                    if (result.IsSuccess)
                    {
                        // Decoding starts at offset 0 of the reply bytes and reads a single
                        // object.
                        var r=0;
                        var rv=result.Value;
                        var ret=(VirtualPlaylistItemQuery)_cx.GetObject(rv,ref r);
                        // A null callback skips delivery only; the remote call has still been
                        // made.
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<VirtualPlaylistItemQuery>(ret)));
                    } else
                    {
                        // On failure the failed result itself is wrapped and passed on.
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<VirtualPlaylistItemQuery>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Calls remote method 842 with an empty payload and delivers the decoded Query of playlist
    /// items to cb_result.
    /// </summary>
    void Playlist.GetItems(ResultCallback<Query<PlaylistItem>> cb_result)
    {
        var cb_result_=cb_result;

        Post(clientcx =>
        {
            using (var z=new MemoryStream())
            {
                // No arguments are written, so z.ToArray() yields an empty array.
                _cx.CallMethod(this._oid,842,z.ToArray(),result =>
                {
                    if (result.IsSuccess)
                    {
                        var r=0;
                        var rv=result.Value;
                        var ret=(Query<PlaylistItem>)_cx.GetObject(rv,ref r);
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<Query<PlaylistItem>>(ret)));
                    } else
                    {
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<Query<PlaylistItem>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Like the parameterless GetItems, but it writes the profile id and then the criteria, and
    /// calls method 843.
    /// </summary>
    void Playlist.GetItems(Sooid profileid,PlaylistItemQueryCriteria criteria,ResultCallback<Query<PlaylistItem>> cb_result)
    {
        var self=this;
        var profileid_=profileid;
        var criteria_=criteria;
        var cb_result_=cb_result;

        Post(clientcx =>
        {
            using (var z=new MemoryStream())
            {
                RemotingUtils.WriteSooid(profileid_,z);
                self._cx.PutObject(criteria_,z,false);
                _cx.CallMethod(this._oid,843,z.ToArray(),result =>
                {
                    if (result.IsSuccess)
                    {
                        var r=0;
                        var rv=result.Value;
                        var ret=(Query<PlaylistItem>)_cx.GetObject(rv,ref r);
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<Query<PlaylistItem>>(ret)));
                    } else
                    {
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<Query<PlaylistItem>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends one PlaylistItem to method 844 and delivers a freshly built list of the items
    /// returned.
    /// </summary>
    void Playlist.GetItemsForPlayback(PlaylistItem item,ResultCallback<IList<PlaylistItem>> cb_result)
    {
        var self=this;
        var item_=item;
        var cb_result_=cb_result;

        Post(clientcx =>
        {
            using (var z=new MemoryStream())
            {
                self._cx.PutObject(item_,z,false);
                _cx.CallMethod(this._oid,844,z.ToArray(),result =>
                {
                    if (result.IsSuccess)
                    {
                        var r=0;
                        var rv=result.Value;
                        // The first integer of the reply is read and discarded only to move r past
                        // it.
                        RemotingUtils.ReadInteger(rv,ref r);
                        // The second integer is the element count; for n = 3, three GetObject
                        // calls follow and each one advances r.
                        var n=RemotingUtils.ReadInteger(rv,ref r);
                        var ret=new List<PlaylistItem>(n);
                        for (var i=0;i<n;i++)
                        {
                            var playlistItem=(PlaylistItem)_cx.GetObject(rv,ref r);
                            ret.Add(playlistItem);
                        }
                        // The list is built from scratch on every successful reply, so each
                        // callback gets its own instance.
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<IList<PlaylistItem>>(ret)));
                    } else
                    {
                        if (cb_result_!=null) clientcx.Post(() => cb_result_(new Result<IList<PlaylistItem>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Every getter returns its cached backing field through Read on the proxy itself; none of them
    /// contacts the remote side, and each shows the value from the last Populate.
    /// </summary>
    string Playlist.Name { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_name); } }

    string Playlist.SortKey { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_sortkey); } }

    PlaylistType Playlist.Type { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_type); } }

    bool Playlist.IsReadOnly { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_isreadonly); } }

    bool Playlist.IsDeletable { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_isdeletable); } }

    int? Playlist.ItemCount { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_itemcount); } }

    string Playlist.Description { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_description); } }

    string Playlist.ExternalLink { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_externallink); } }

    string Playlist.CuratedBy { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_curatedby); } }

    DataList<string> Playlist.Genres { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_genres); } }

    Profile Playlist.Profile { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_profile); } }

    DateTime? Playlist.ModificationTime { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_modificationtime); } }

    Guid? Playlist.LocationId { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_locationid); } }

    bool Playlist.IsExportSupported { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_isexportsupported); } }

    bool Playlist.IsDownloadSupported { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_isdownloadsupported); } }

    bool Playlist.ContainsLibraryItems { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_containslibraryitems); } }

    int? Playlist.AlbumCount { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_albumcount); } }

    int? Playlist.MainPerformerCount { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_mainperformercount); } }

    int? Playlist.TrackCount { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_trackcount); } }

    int? Playlist.LengthSeconds { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_lengthseconds); } }

    DataList<Image> Playlist.Images { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_images); } }

    bool Playlist.IsAvailable { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_isavailable); } }

    bool Playlist.IsPlayable { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_isplayable); } }

    DataList<TagLite> Playlist.Tags { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_tags); } }

    DataList<string> Playlist.SampleArtistNames { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_sampleartistnames); } }

    Sooid? Playlist.PlaylistFolderId { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_playlistfolderid); } }

    bool Playlist.HasUnplayableItems { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_hasunplayableitems); } }

    PlaylistImproverHelper Playlist.ImproverHelper { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_improverhelper); } }

    bool Playlist.IsImproverActive { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_isimproveractive); } }

    AlbumQueryCriteria Playlist.AlbumCriteria { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_albumcriteria); } }

    TrackQueryCriteria Playlist.TrackCriteria { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_trackcriteria); } }

    bool Playlist.SupportsVirtualItemsQuery { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsquery); } }

    bool Playlist.SupportsVirtualItemsQueryV2 { get { return this.Read(h => h._backing__Eldelin_Broker_Api_Playlist_supportsvirtualitemsqueryv2); } }

    /// <summary>
    /// The PlaylistBase members follow the same pattern and read the fields filled by LocalIds 34
    /// to 36.
    /// </summary>
    Sooid PlaylistBase.PlaylistId { get { return this.Read(h => h._backing__Eldelin_Broker_Api_PlaylistBase_playlistid); } }

    Zalsabex.Broker.Api.Broker PlaylistBase.Broker { get { return this.Read(h => h._backing__Eldelin_Broker_Api_PlaylistBase_broker); } }

    MediaSource PlaylistBase.Source { get { return this.Read(h => h._backing__Eldelin_Broker_Api_PlaylistBase_source); } }
    /// <summary>
    /// The cover image getter uses the same Read pattern over the field filled by LocalId 37.
    /// </summary>
    Image Playlist.CoverImage { get { return Read(h => h._backing__Eldelin_Broker_Api_Playlist_coverimage); } }
}
