/*
 * Keeps a client-side mirror of one remote tag object, which is identified by a remoting context
 * and an object id. Every property getter returns a cached backing field through the base class's
 * Read, and only Reset and Populate write those fields. Populate decodes a stream of field ids and
 * values sent by the remote side; on a refresh it calls WriteBarrier and Reset first, then raises
 * Changed. GetImages hands its work to Post, calls remote method 852, decodes a count-prefixed
 * list of objects and posts the result to the callback. NotifyEvent maps remote event ids to the
 * Deleted handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Tag_Proxy : SharedObject<Eldelin_Broker_Api_Tag_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Tag, Zalsabex.Broker.Api.TagLite, Zalsabex.Broker.Api.TagBase {
    /// <summary>
    /// Remoting context used for method calls and for decoding object references in replies and
    /// property streams; IReferenceTypeProxy.Context exposes it.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Id of the remote object this proxy stands for; it is passed to every CallMethod call and
    /// exposed through IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// Both event holders are static, so there is one Event instance for all proxies of this class,
    /// and each proxy passes itself as the argument when it fires.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.Tag>> Eldelin_Broker_Api_Tag_DeletedEvent = new Event<Action<Zalsabex.Broker.Api.Tag>>();
    private static Event<Action<Zalsabex.Broker.Api.TagLite>> Eldelin_Broker_Api_TagLite_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.TagLite>>();

    internal Eldelin_Broker_Api_Tag_Proxy(IRemotingContext cx, long oid) {
      _cx = cx;
      _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares the same context, id and
    /// referenced objects such as the DataList fields, while the value-type fields are copied.
    /// </summary>
    protected override Eldelin_Broker_Api_Tag_Proxy Copy() {
      Eldelin_Broker_Api_Tag_Proxy h = (Eldelin_Broker_Api_Tag_Proxy) MemberwiseClone();
      return h;
    }

    IRemotingContext IReferenceTypeProxy.Context {
      get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId {
      get { return _oid; }
    }

    /// <summary>
    /// The event is implemented explicitly and is reachable only through the Tag interface. It is
    /// raised only from NotifyEvent when the remote side sends event 156.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Tag> Zalsabex.Broker.Api.Tag.Deleted {
      add { AddHandler(Eldelin_Broker_Api_Tag_DeletedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_Tag_DeletedEvent, value); }
    }

    /// <summary>
    /// Changed is raised only by Populate on a non-initial update, after all fields have been
    /// replaced.
    /// </summary>
    event Action<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TagLite.Changed {
      add { AddHandler(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }
    }

    // Eldelin.Broker.Api.Tag

    void Zalsabex.Broker.Api.Tag.GetImages(int max_count, ResultCallback<IList<Zalsabex.Broker.Api.Image>> cb_result) {
      // The whole call, including argument encoding, runs inside the delegate given to Post, and
      // the clientcx it supplies is used later to deliver the callback.
      Post(clientcx => {
        using (MemoryStream _argstream = new MemoryStream()) {
          RemotingUtils.WriteInteger(max_count, _argstream);
          // The only argument written is max_count, so the remote method 852 receives one integer.
          _cx.CallMethod(_oid, 852, _argstream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
              int _pos = 0;
              byte[] _ret_r = result.Value;
              // The first integer of the reply is read and discarded, and the element count
              // follows it. For a reply of [x, 2, ref, ref], this gives a list of two objects
              // decoded through _cx.GetObject.
              RemotingUtils.ReadInteger(_ret_r, ref _pos);
              int _ret_count = RemotingUtils.ReadInteger(_ret_r, ref _pos);
              // A count of 0 yields an empty list that is not null, so the callback still sees
              // success.
              IList<Zalsabex.Broker.Api.Image> ret = new List<Zalsabex.Broker.Api.Image>(_ret_count);
              for (int __i = 0; __i < _ret_count; __i++) {
                Zalsabex.Broker.Api.Image _ret_ret = (Zalsabex.Broker.Api.Image) _cx.GetObject(_ret_r, ref _pos);
                ret.Add(_ret_ret);
              }
              // The callback is posted to clientcx rather than called directly on the reply path.
              // When cb_result is null, the remote call still happens and the result is dropped.
              if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.Image>>(ret)));
            } else {
              // On failure, the list is never built. The error result is wrapped into a Result of
              // the list type and handed to the callback.
              if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.Image>>(result)));
            }
          });
        }
      });
    }

    Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.Tag.Image {
      // Each getter reads its field through Read with a selector on the instance instead of
      // touching the field directly. This pairs with the WriteBarrier call that Populate makes
      // before it rewrites fields.
      get { return Read<Zalsabex.Broker.Api.Image>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_Tag_image); }
    }
    private Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Tag_image;

    string Zalsabex.Broker.Api.Tag.Description {
      get { return Read<string>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_Tag_description); }
    }
    private string _backing__Eldelin_Broker_Api_Tag_description;

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> Zalsabex.Broker.Api.Tag.SampleImages {
      get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_Tag_sampleimages); }
    }
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> _backing__Eldelin_Broker_Api_Tag_sampleimages;

    // Eldelin.Broker.Api.TagLite

    string Zalsabex.Broker.Api.TagLite.FilterKey {
      get { return Read<string>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_filterkey); }
    }
    private string _backing__Eldelin_Broker_Api_TagLite_filterkey;

    string Zalsabex.Broker.Api.TagLite.SortKey {
      get { return Read<string>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_sortkey); }
    }
    private string _backing__Eldelin_Broker_Api_TagLite_sortkey;

    string Zalsabex.Broker.Api.TagLite.Name {
      get { return Read<string>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_name); }
    }
    private string _backing__Eldelin_Broker_Api_TagLite_name;

    Zalsabex.Broker.Api.Profile Zalsabex.Broker.Api.TagLite.Profile {
      get { return Read<Zalsabex.Broker.Api.Profile>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_profile); }
    }
    private Zalsabex.Broker.Api.Profile _backing__Eldelin_Broker_Api_TagLite_profile;

    string Zalsabex.Broker.Api.TagLite.Type {
      get { return Read<string>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_type); }
    }
    private string _backing__Eldelin_Broker_Api_TagLite_type;

    string Zalsabex.Broker.Api.TagLite.Subtype {
      get { return Read<string>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_subtype); }
    }
    private string _backing__Eldelin_Broker_Api_TagLite_subtype;

    bool Zalsabex.Broker.Api.TagLite.IsReadOnly {
      get { return Read<bool>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_isreadonly); }
    }
    private bool _backing__Eldelin_Broker_Api_TagLite_isreadonly;

    bool Zalsabex.Broker.Api.TagLite.IsDeletable {
      get { return Read<bool>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_isdeletable); }
    }
    private bool _backing__Eldelin_Broker_Api_TagLite_isdeletable;

    bool Zalsabex.Broker.Api.TagLite.IsAvailable {
      get { return Read<bool>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_isavailable); }
    }
    private bool _backing__Eldelin_Broker_Api_TagLite_isavailable;

    DateTime Zalsabex.Broker.Api.TagLite.CreatedTime {
      get { return Read<DateTime>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_createdtime); }
    }
    private DateTime _backing__Eldelin_Broker_Api_TagLite_createdtime;

    DateTime Zalsabex.Broker.Api.TagLite.ModifiedTime {
      get { return Read<DateTime>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_modifiedtime); }
    }
    private DateTime _backing__Eldelin_Broker_Api_TagLite_modifiedtime;

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.TagLite.Tags {
      get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagLite_tags); }
    }
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_TagLite_tags;

    // Eldelin.Broker.Api.TagBase

    System.Sooid Zalsabex.Broker.Api.TagBase.TagId {
      get { return Read<System.Sooid>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagBase_tagid); }
    }
    private System.Sooid _backing__Eldelin_Broker_Api_TagBase_tagid;

    Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.TagBase.Broker {
      get { return Read<Zalsabex.Broker.Api.Broker>((Eldelin_Broker_Api_Tag_Proxy self) => self._backing__Eldelin_Broker_Api_TagBase_broker); }
    }
    private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_TagBase_broker;

    #region Property population

    /// <summary>
    /// Puts every backing field back to its type default: null for references, false for flags, and
    /// a default-constructed DateTime and Sooid. Populate calls it on updates, so fields missing
    /// from an update stream do not keep stale values.
    /// </summary>
    internal void Reset() {
      _backing__Eldelin_Broker_Api_Tag_image = null;
      _backing__Eldelin_Broker_Api_Tag_description = null;
      _backing__Eldelin_Broker_Api_Tag_sampleimages = null;
      _backing__Eldelin_Broker_Api_TagLite_filterkey = null;
      _backing__Eldelin_Broker_Api_TagLite_sortkey = null;
      _backing__Eldelin_Broker_Api_TagLite_name = null;
      _backing__Eldelin_Broker_Api_TagLite_profile = null;
      _backing__Eldelin_Broker_Api_TagLite_type = null;
      _backing__Eldelin_Broker_Api_TagLite_subtype = null;
      _backing__Eldelin_Broker_Api_TagLite_isreadonly = false;
      _backing__Eldelin_Broker_Api_TagLite_isdeletable = false;
      _backing__Eldelin_Broker_Api_TagLite_isavailable = false;
      _backing__Eldelin_Broker_Api_TagLite_createdtime = new DateTime();
      _backing__Eldelin_Broker_Api_TagLite_modifiedtime = new DateTime();
      _backing__Eldelin_Broker_Api_TagLite_tags = null;
      _backing__Eldelin_Broker_Api_TagBase_tagid = new System.Sooid();
      _backing__Eldelin_Broker_Api_TagBase_broker = null;
    }

    /// <summary>
    /// In the stream r, each entry is a flex-int field id followed by that field's value, and an id
    /// of 0 ends the stream. The id indexes props, and the mapping's LocalId picks the backing
    /// field.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
      // On an initial fill the fields are still at their defaults, so only updates need the
      // barrier and reset. For example, an update stream "6, name, 0" sets Name and leaves every
      // other field at its default.
      if (!initial) {
        WriteBarrier(false);
        Reset();
      }
      for (;;) {
        // The id 0 terminator is tested before props is indexed, so props[0] is never read.
        int fid = RemotingUtils.ReadFlexInt(r, ref pos);
        if (fid == 0) break;
        // Each case has to consume exactly its own value bytes, because pos is shared. A case that
        // read too much or too little would shift every later field in the stream.
        PropertyMapping p = props[fid];
        switch (p.LocalId) {
          case 1: {  // image
            // Object references are decoded by the context rather than by RemotingUtils, then cast
            // to the expected interface type.
            _backing__Eldelin_Broker_Api_Tag_image = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos);
            break;
          }
          case 2: {  // description
            _backing__Eldelin_Broker_Api_Tag_description = RemotingUtils.ReadString(r, ref pos);
            break;
          }
          case 3: {  // sampleimages
            _backing__Eldelin_Broker_Api_Tag_sampleimages = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) _cx.GetObject(r, ref pos);
            break;
          }
          case 4: {  // filterkey
            _backing__Eldelin_Broker_Api_TagLite_filterkey = RemotingUtils.ReadString(r, ref pos);
            break;
          }
          case 5: {  // sortkey
            _backing__Eldelin_Broker_Api_TagLite_sortkey = RemotingUtils.ReadString(r, ref pos);
            break;
          }
          case 6: {  // name
            _backing__Eldelin_Broker_Api_TagLite_name = RemotingUtils.ReadString(r, ref pos);
            break;
          }
          case 7: {  // profile
            _backing__Eldelin_Broker_Api_TagLite_profile = (Zalsabex.Broker.Api.Profile) _cx.GetObject(r, ref pos);
            break;
          }
          case 8: {  // type
            _backing__Eldelin_Broker_Api_TagLite_type = RemotingUtils.ReadString(r, ref pos);
            break;
          }
          case 9: {  // subtype
            _backing__Eldelin_Broker_Api_TagLite_subtype = RemotingUtils.ReadString(r, ref pos);
            break;
          }
          case 10: {  // isreadonly
            _backing__Eldelin_Broker_Api_TagLite_isreadonly = RemotingUtils.ReadBoolean(r, ref pos);
            break;
          }
          case 11: {  // isdeletable
            _backing__Eldelin_Broker_Api_TagLite_isdeletable = RemotingUtils.ReadBoolean(r, ref pos);
            break;
          }
          case 12: {  // isavailable
            _backing__Eldelin_Broker_Api_TagLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
            break;
          }
          case 13: {  // createdtime
            _backing__Eldelin_Broker_Api_TagLite_createdtime = RemotingUtils.ReadDateTime(r, ref pos);
            break;
          }
          case 14: {  // modifiedtime
            _backing__Eldelin_Broker_Api_TagLite_modifiedtime = RemotingUtils.ReadDateTime(r, ref pos);
            break;
          }
          case 15: {  // tags
            _backing__Eldelin_Broker_Api_TagLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>) _cx.GetObject(r, ref pos);
            break;
          }
          case 16: {  // tagid
            _backing__Eldelin_Broker_Api_TagBase_tagid = RemotingUtils.ReadSooid(r, ref pos);
            break;
          }
          case 17: {  // broker
            _backing__Eldelin_Broker_Api_TagBase_broker = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos);
            break;
          }
          // When a LocalId has no case here, Skip moves pos past that value so the fields after it
          // still decode correctly.
          default: {
            p.Skip(r, ref pos);
            break;
          }
        }
      }
      // The event fires only after the terminator has been reached, so handlers see the fully
      // rewritten state. Changed is fired even when it was the Tag interface's data that changed.
      if (!initial) {
        FireEvent(Eldelin_Broker_Api_TagLite_ChangedEvent, h => h(this));
      }
    }

    /// <summary>
    /// For the deleted event the payload in r is not read, and pos is left unchanged.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
      switch (eid) {
        case 156: { // deleted
          FireEvent(Eldelin_Broker_Api_Tag_DeletedEvent, h => h(this));
          return;
        }
        default:
          // Any event id other than 156 throws, so a new remote event id needs its own case here
          // before it reaches this proxy.
          throw new MissingEventException("unknown event id: " + eid);
      }
    }

    #endregion
  }
