/*
 * Mirrors one remote work object on the client. Populate decodes a keyed property stream into
 * private backing fields, and the explicit interface getters return those fields through the base
 * Read call. Each instance is tied to one remoting context and one object id. NotifyEvent uses
 * them to turn incoming event ids 126 and 127 into the Deleted and AvailableSourcesChanged events,
 * and GetPerformances uses them to call remote method 784. A non-initial Populate calls
 * WriteBarrier, clears every field with Reset, decodes the stream and raises the WorkLite Changed
 * event; the first fill raises no event.
 */
#pragma warning disable 108

/// <summary>
/// All interface members are implemented explicitly, so callers reach them only through Work,
/// WorkLite, WorkBase, FavoriteLite or IReferenceTypeProxy references, never through the class type
/// itself.
/// </summary>
public class Eldelin_Broker_Api_Work_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Work_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Work, Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase, Zalsabex.Broker.Api.FavoriteLite
{
  /// <summary>
  /// _cx and _oid are set once by the constructor and Reset does not touch them, so a repopulated
  /// proxy still addresses the same remote object through the same context.
  /// </summary>
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

  private readonly long _oid;

  /// <summary>
  /// Every backing field holds the last decoded value of one property; only Populate and Reset
  /// write them, and the getters read them only through Read.
  /// </summary>
  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> _backing__Eldelin_Broker_Api_Work_availablesources;

  private bool _backing__Eldelin_Broker_Api_Work_isloading;

  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Part> _backing__Eldelin_Broker_Api_Work_parts;

  private bool _backing__Eldelin_Broker_Api_Work_isavailable;

  private Zalsabex.Broker.Api.DataList<long> _backing__Eldelin_Broker_Api_Work_sourceworkids;

  private System.Nullable<System.Sooid> _backing__Eldelin_Broker_Api_Work_externalworkid;

  private Zalsabex.Broker.Api.PersistentWorkId _backing__Eldelin_Broker_Api_Work_persistentworkid;

  /// <summary>
  /// Filled by LocalId 8 and returned by the ZalsabexWorkId getter.
  /// </summary>
  private System.Nullable<long> _backing__Eldelin_Broker_Api_WorkLite_roonworkid;

  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_WorkLite_composers;

  private string _backing__Eldelin_Broker_Api_WorkLite_title;

  private string _backing__Eldelin_Broker_Api_WorkLite_sortkey;

  private string _backing__Eldelin_Broker_Api_WorkLite_filterkey;

  private string _backing__Eldelin_Broker_Api_WorkLite_period;

  /// <summary>
  /// Both NullDate fields are decoded by the shared NullDate custom value reader, not by a
  /// RemotingUtils primitive.
  /// </summary>
  private Zalsabex.NullDate _backing__Eldelin_Broker_Api_WorkLite_compositionstartdate;

  private Zalsabex.NullDate _backing__Eldelin_Broker_Api_WorkLite_compositionenddate;

  private Zalsabex.Broker.Api.Description _backing__Eldelin_Broker_Api_WorkLite_description;

  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> _backing__Eldelin_Broker_Api_WorkLite_images;

  private Zalsabex.Broker.Api.Instrumentation _backing__Eldelin_Broker_Api_WorkLite_instrumentation;

  private string _backing__Eldelin_Broker_Api_WorkLite_form;

  private System.Nullable<int> _backing__Eldelin_Broker_Api_WorkLite_performancecount;

  private System.Nullable<int> _backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden;

  private bool _backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata;

  private bool _backing__Eldelin_Broker_Api_WorkLite_isworkinteresting;

  /// <summary>
  /// The three ProfileData&lt;bool&gt; flags are decoded by one shared custom value reader, each
  /// after a discarded leading integer.
  /// </summary>
  private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_WorkLite_isfavorite;

  private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_WorkLite_isbanned;

  private Zalsabex.Broker.Api.ProfileData<bool> _backing__Eldelin_Broker_Api_WorkLite_islistenlater;

  private bool _backing__Eldelin_Broker_Api_WorkLite_isexportsupported;

  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CatalogNumber> _backing__Eldelin_Broker_Api_WorkLite_catalognumbers;

  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_WorkLite_tags;

  private System.Nullable<int> _backing__Eldelin_Broker_Api_WorkLite_lengthseconds;

  private bool _backing__Eldelin_Broker_Api_WorkLite_ishidden;

  private System.Nullable<double> _backing__Eldelin_Broker_Api_WorkLite_popularity;

  private long _backing__Eldelin_Broker_Api_WorkBase_workid;

  private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_WorkBase_broker;

  /// <summary>
  /// Stored as an enum converted from a plain integer, so it can hold a number that MediaSource
  /// does not declare.
  /// </summary>
  private Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_WorkBase_source;

  /// <summary>
  /// Loads no properties, so every getter returns its type's default until Populate runs.
  /// </summary>
  internal Eldelin_Broker_Api_Work_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  /// <summary>
  /// MemberwiseClone makes a shallow copy. The clone shares the same list, description, broker and
  /// other object references, plus the same _cx and _oid, while value-typed fields are copied.
  /// </summary>
  protected override Eldelin_Broker_Api_Work_Proxy Copy()
  {
    Eldelin_Broker_Api_Work_Proxy h = (Eldelin_Broker_Api_Work_Proxy)MemberwiseClone();
    return h;
  }

  /// <summary>
  /// Context and ObjectId give remoting code the two identity values that GetPerformances also uses
  /// to address calls.
  /// </summary>
  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }

  /// <summary>
  /// Sets every backing field to its type's default: null for references and nullables, false for
  /// bools, 0 for WorkId and enum value 0 for Source. It leaves _cx and _oid unchanged.
  /// </summary>
  internal void Reset()
  {
    _backing__Eldelin_Broker_Api_Work_availablesources = default;
    _backing__Eldelin_Broker_Api_Work_isloading = default;
    _backing__Eldelin_Broker_Api_Work_parts = default;
    _backing__Eldelin_Broker_Api_Work_isavailable = default;
    _backing__Eldelin_Broker_Api_Work_sourceworkids = default;
    _backing__Eldelin_Broker_Api_Work_externalworkid = default;
    _backing__Eldelin_Broker_Api_Work_persistentworkid = default;
    _backing__Eldelin_Broker_Api_WorkLite_roonworkid = default;
    _backing__Eldelin_Broker_Api_WorkLite_composers = default;
    _backing__Eldelin_Broker_Api_WorkLite_title = default;
    _backing__Eldelin_Broker_Api_WorkLite_sortkey = default;
    _backing__Eldelin_Broker_Api_WorkLite_filterkey = default;
    _backing__Eldelin_Broker_Api_WorkLite_period = default;
    _backing__Eldelin_Broker_Api_WorkLite_compositionstartdate = default;
    _backing__Eldelin_Broker_Api_WorkLite_compositionenddate = default;
    _backing__Eldelin_Broker_Api_WorkLite_description = default;
    _backing__Eldelin_Broker_Api_WorkLite_images = default;
    _backing__Eldelin_Broker_Api_WorkLite_instrumentation = default;
    _backing__Eldelin_Broker_Api_WorkLite_form = default;
    _backing__Eldelin_Broker_Api_WorkLite_performancecount = default;
    _backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden = default;
    _backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata = default;
    _backing__Eldelin_Broker_Api_WorkLite_isworkinteresting = default;
    _backing__Eldelin_Broker_Api_WorkLite_isfavorite = default;
    _backing__Eldelin_Broker_Api_WorkLite_isbanned = default;
    _backing__Eldelin_Broker_Api_WorkLite_islistenlater = default;
    _backing__Eldelin_Broker_Api_WorkLite_isexportsupported = default;
    _backing__Eldelin_Broker_Api_WorkLite_catalognumbers = default;
    _backing__Eldelin_Broker_Api_WorkLite_tags = default;
    _backing__Eldelin_Broker_Api_WorkLite_lengthseconds = default;
    _backing__Eldelin_Broker_Api_WorkLite_ishidden = default;
    _backing__Eldelin_Broker_Api_WorkLite_popularity = default;
    _backing__Eldelin_Broker_Api_WorkBase_workid = default;
    _backing__Eldelin_Broker_Api_WorkBase_broker = default;
    _backing__Eldelin_Broker_Api_WorkBase_source = default;
  }

  /// <summary>
  /// props maps each wire key to a PropertyMapping, and r is the encoded buffer. pos is passed by
  /// ref and ends just past the terminating zero key, so the caller can keep reading from the same
  /// buffer.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    // An update replaces the whole state, not only the sent keys. If the stream carries only the
    // keys for title and WorkId, every other property reads as default afterwards.
    if (!initial)
    {
      // The barrier is called before Reset, so no backing field has changed yet when it runs.
      base.WriteBarrier(false);
      Reset();
    }

    int k;

    // A key of 0 ends the stream, so 0 is never a property key. k indexes props directly, and a
    // key outside the array throws IndexOutOfRangeException.
    while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      Zalsabex.Broker.Remoting.PropertyMapping p = props[k];

      // The switch tests the mapping's LocalId, not the wire key, so props decides which local
      // property each wire key feeds.
      switch (p.LocalId)
      {
        case 1:
          // Object-valued properties come from _cx.GetObject and are cast. A null result is stored
          // as null, and an object of another type throws InvalidCastException.
          _backing__Eldelin_Broker_Api_Work_availablesources = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource>)_cx.GetObject(r, ref pos);
          break;
        case 2:
          _backing__Eldelin_Broker_Api_Work_isloading = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 3:
          _backing__Eldelin_Broker_Api_Work_parts = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Part>)_cx.GetObject(r, ref pos);
          break;
        case 4:
          _backing__Eldelin_Broker_Api_Work_isavailable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 5:
          _backing__Eldelin_Broker_Api_Work_sourceworkids = (Zalsabex.Broker.Api.DataList<long>)_cx.GetObject(r, ref pos);
          break;
        case 6:
          _backing__Eldelin_Broker_Api_Work_externalworkid = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalSooid(r, ref pos);
          break;
        case 7:
          _backing__Eldelin_Broker_Api_Work_persistentworkid = (Zalsabex.Broker.Api.PersistentWorkId)_cx.GetObject(r, ref pos);
          break;
        case 8:
          _backing__Eldelin_Broker_Api_WorkLite_roonworkid = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
          break;
        case 9:
          _backing__Eldelin_Broker_Api_WorkLite_composers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
          break;
        case 10:
          _backing__Eldelin_Broker_Api_WorkLite_title = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        case 11:
          _backing__Eldelin_Broker_Api_WorkLite_sortkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        case 12:
          _backing__Eldelin_Broker_Api_WorkLite_filterkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        case 13:
          _backing__Eldelin_Broker_Api_WorkLite_period = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        case 14:
          // This leading integer is read and thrown away. Reading it advances pos, so the custom
          // reader starts on the value that follows.
          Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          _backing__Eldelin_Broker_Api_WorkLite_compositionstartdate = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
          break;
        case 15:
          Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          _backing__Eldelin_Broker_Api_WorkLite_compositionenddate = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
          break;
        case 16:
          _backing__Eldelin_Broker_Api_WorkLite_description = (Zalsabex.Broker.Api.Description)_cx.GetObject(r, ref pos);
          break;
        case 17:
          _backing__Eldelin_Broker_Api_WorkLite_images = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos);
          break;
        case 18:
          _backing__Eldelin_Broker_Api_WorkLite_instrumentation = (Zalsabex.Broker.Api.Instrumentation)_cx.GetObject(r, ref pos);
          break;
        case 19:
          _backing__Eldelin_Broker_Api_WorkLite_form = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        case 20:
          _backing__Eldelin_Broker_Api_WorkLite_performancecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
          break;
        case 21:
          _backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
          break;
        case 22:
          _backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 23:
          _backing__Eldelin_Broker_Api_WorkLite_isworkinteresting = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 24:
          Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          // The leading integer is consumed in the same way as for the dates, and then the shared
          // ProfileData reader decodes the flag.
          _backing__Eldelin_Broker_Api_WorkLite_isfavorite = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
          break;
        case 25:
          Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          _backing__Eldelin_Broker_Api_WorkLite_isbanned = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
          break;
        case 26:
          Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          _backing__Eldelin_Broker_Api_WorkLite_islistenlater = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos);
          break;
        case 27:
          _backing__Eldelin_Broker_Api_WorkLite_isexportsupported = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 28:
          _backing__Eldelin_Broker_Api_WorkLite_catalognumbers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CatalogNumber>)_cx.GetObject(r, ref pos);
          break;
        case 29:
          _backing__Eldelin_Broker_Api_WorkLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)_cx.GetObject(r, ref pos);
          break;
        case 30:
          _backing__Eldelin_Broker_Api_WorkLite_lengthseconds = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
          break;
        case 31:
          _backing__Eldelin_Broker_Api_WorkLite_ishidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 32:
          _backing__Eldelin_Broker_Api_WorkLite_popularity = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDouble(r, ref pos);
          break;
        case 33:
          _backing__Eldelin_Broker_Api_WorkBase_workid = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
          break;
        case 34:
          _backing__Eldelin_Broker_Api_WorkBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
          break;
        case 35:
          // The cast does not check the range, so an unknown number is kept as an undeclared
          // MediaSource value.
          _backing__Eldelin_Broker_Api_WorkBase_source = (Zalsabex.Broker.Api.MediaSource)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          break;
        default:
          // Skip moves pos past the value of an unrecognised property, so the keys after it still
          // decode in step.
          p.Skip(r, ref pos);
          break;
      }
    }

    // Raised only after every field is written, and even when the stream held no properties at
    // all. Handlers receive this proxy typed as WorkLite.
    if (!initial)
      FireEvent<System.Action<Zalsabex.Broker.Api.WorkLite>>(Eldelin_Broker_Api_WorkLite_ChangedEvent, h => h(this));
  }

  /// <summary>
  /// Turns a remote event into a local event and changes no backing field.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    switch (eid)
    {
      case 126:
        {
          // The WorkBase argument is decoded before the handlers run, which advances pos past the
          // event payload.
          Zalsabex.Broker.Api.WorkBase arg_arg2 = (Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
          FireEvent<System.Action<Zalsabex.Broker.Api.Work, Zalsabex.Broker.Api.WorkBase>>(Eldelin_Broker_Api_Work_DeletedEvent, h => h(this, arg_arg2));
          break;
        }

      case 127:
        FireEvent<System.Action<Zalsabex.Broker.Api.Work>>(Eldelin_Broker_Api_Work_AvailableSourcesChangedEvent, h => h(this));
        break;
      default:
        // An unknown id throws before any handler runs, and the rest of the payload is left
        // unread.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
    }
  }

  /// <summary>
  /// The event objects are static and built once, so every instance passes the same object to
  /// AddHandler, RemoveHandler and FireEvent.
  /// </summary>
  private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Work, Zalsabex.Broker.Api.WorkBase>> Eldelin_Broker_Api_Work_DeletedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Work, Zalsabex.Broker.Api.WorkBase>>();

  /// <summary>
  /// The add and remove accessors only forward the handler to the base class together with the
  /// shared event object.
  /// </summary>
  event System.Action<Zalsabex.Broker.Api.Work, Zalsabex.Broker.Api.WorkBase> Zalsabex.Broker.Api.Work.Deleted
  {
    add
    {
      AddHandler(Eldelin_Broker_Api_Work_DeletedEvent, value);
    }
    remove
    {
      RemoveHandler(Eldelin_Broker_Api_Work_DeletedEvent, value);
    }
  }

  private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Work>> Eldelin_Broker_Api_Work_AvailableSourcesChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Work>>();

  event System.Action<Zalsabex.Broker.Api.Work> Zalsabex.Broker.Api.Work.AvailableSourcesChanged
  {
    add
    {
      AddHandler(Eldelin_Broker_Api_Work_AvailableSourcesChangedEvent, value);
    }
    remove
    {
      RemoveHandler(Eldelin_Broker_Api_Work_AvailableSourcesChangedEvent, value);
    }
  }

  private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.WorkLite>> Eldelin_Broker_Api_WorkLite_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.WorkLite>>();

  event System.Action<Zalsabex.Broker.Api.WorkLite> Zalsabex.Broker.Api.WorkLite.Changed
  {
    add
    {
      AddHandler(Eldelin_Broker_Api_WorkLite_ChangedEvent, value);
    }
    remove
    {
      RemoveHandler(Eldelin_Broker_Api_WorkLite_ChangedEvent, value);
    }
  }

  /// <summary>
  /// Returns nothing directly: cb_result later receives either the decoded query or the failed
  /// result.
  /// </summary>
  void Zalsabex.Broker.Api.Work.GetPerformances(System.Sooid profileid, Zalsabex.Broker.Api.MediaSource source, Zalsabex.Broker.Api.GetPerformancesMode mode, Zalsabex.Broker.Api.WorkPerformanceQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Performance>> cb_result)
  {
    // The work runs inside Post, and clientcx is the context used later to deliver cb_result.
    Post(clientcx =>
    {
      using (System.IO.MemoryStream tmp = new System.IO.MemoryStream())
      {
        // The arguments are written in this order: profile id, source as int, mode as int, then
        // criteria. Reordering the writes changes the payload that method 784 receives.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, tmp);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)source, tmp);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, tmp);
        _cx.PutObject(criteria, tmp, false);

        // ToArray copies the bytes into a new array, so the stream can be disposed when the using
        // block ends while the call is still pending.
        _cx.CallMethod(_oid, 784, tmp.ToArray(), result =>
        {
          if (result.IsSuccess)
          {
            // Decoding starts at offset 0 because the whole success payload is the single query
            // object.
            int pos = 0;
            byte[] tmpr = result.Value;
            Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Performance> ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Performance>)_cx.GetObject(tmpr, ref pos);
            // The reply is decoded even if cb_result is null and then dropped. A non-null callback
            // runs through clientcx.Post, not on the thread that received the reply.
            if (cb_result is not null)
              clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Performance>>(ret)));
          }
          else
          {
            // On failure the original result is wrapped as it is, so the callback sees the failure
            // that CallMethod reported.
            if (cb_result is not null)
              clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Performance>>(result)));
          }
        });
      }
    });
  }

  /// <summary>
  /// Each getter below reads its field through Read with a lambda on h, the instance that Read
  /// supplies, rather than reading the field directly.
  /// </summary>
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> Zalsabex.Broker.Api.Work.AvailableSources
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Work_availablesources);
    }
  }

  bool Zalsabex.Broker.Api.Work.IsLoading
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Work_isloading);
    }
  }

  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Part> Zalsabex.Broker.Api.Work.Parts
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Work_parts);
    }
  }

  bool Zalsabex.Broker.Api.Work.IsAvailable
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Work_isavailable);
    }
  }

  Zalsabex.Broker.Api.DataList<long> Zalsabex.Broker.Api.Work.SourceWorkIds
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Work_sourceworkids);
    }
  }

  System.Nullable<System.Sooid> Zalsabex.Broker.Api.Work.ExternalWorkId
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Work_externalworkid);
    }
  }

  Zalsabex.Broker.Api.PersistentWorkId Zalsabex.Broker.Api.Work.PersistentWorkId
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_Work_persistentworkid);
    }
  }

  /// <summary>
  /// Returns the field filled by LocalId 8; it stays null until a stream carries that key.
  /// </summary>
  System.Nullable<long> Zalsabex.Broker.Api.WorkLite.ZalsabexWorkId
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_roonworkid);
    }
  }

  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.WorkLite.Composers
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_composers);
    }
  }

  string Zalsabex.Broker.Api.WorkLite.Title
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_title);
    }
  }

  string Zalsabex.Broker.Api.WorkLite.SortKey
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_sortkey);
    }
  }

  string Zalsabex.Broker.Api.WorkLite.FilterKey
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_filterkey);
    }
  }

  string Zalsabex.Broker.Api.WorkLite.Period
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_period);
    }
  }

  Zalsabex.NullDate Zalsabex.Broker.Api.WorkLite.CompositionStartDate
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_compositionstartdate);
    }
  }

  Zalsabex.NullDate Zalsabex.Broker.Api.WorkLite.CompositionEndDate
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_compositionenddate);
    }
  }

  Zalsabex.Broker.Api.Description Zalsabex.Broker.Api.WorkLite.Description
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_description);
    }
  }

  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> Zalsabex.Broker.Api.WorkLite.Images
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_images);
    }
  }

  Zalsabex.Broker.Api.Instrumentation Zalsabex.Broker.Api.WorkLite.Instrumentation
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_instrumentation);
    }
  }

  string Zalsabex.Broker.Api.WorkLite.Form
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_form);
    }
  }

  System.Nullable<int> Zalsabex.Broker.Api.WorkLite.PerformanceCount
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_performancecount);
    }
  }

  System.Nullable<int> Zalsabex.Broker.Api.WorkLite.PerformanceCountIncludingHidden
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden);
    }
  }

  bool Zalsabex.Broker.Api.WorkLite.HasWorkLevelMetadata
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata);
    }
  }

  bool Zalsabex.Broker.Api.WorkLite.IsWorkInteresting
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_isworkinteresting);
    }
  }

  Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.WorkLite.IsFavorite
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_isfavorite);
    }
  }

  Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.WorkLite.IsBanned
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_isbanned);
    }
  }

  Zalsabex.Broker.Api.ProfileData<bool> Zalsabex.Broker.Api.WorkLite.IsListenLater
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_islistenlater);
    }
  }

  bool Zalsabex.Broker.Api.WorkLite.IsExportSupported
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_isexportsupported);
    }
  }

  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CatalogNumber> Zalsabex.Broker.Api.WorkLite.CatalogNumbers
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_catalognumbers);
    }
  }

  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.WorkLite.Tags
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_tags);
    }
  }

  System.Nullable<int> Zalsabex.Broker.Api.WorkLite.LengthSeconds
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_lengthseconds);
    }
  }

  bool Zalsabex.Broker.Api.WorkLite.IsHidden
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_ishidden);
    }
  }

  System.Nullable<double> Zalsabex.Broker.Api.WorkLite.Popularity
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkLite_popularity);
    }
  }

  /// <summary>
  /// WorkId is 0 before the first Populate, and also after any update whose stream omits LocalId
  /// 33.
  /// </summary>
  long Zalsabex.Broker.Api.WorkBase.WorkId
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkBase_workid);
    }
  }

  Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.WorkBase.Broker
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkBase_broker);
    }
  }

  /// <summary>
  /// Returns the value decoded from an integer under LocalId 35, or enum value 0 when that key was
  /// not sent.
  /// </summary>
  Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.WorkBase.Source
  {
    get
    {
      return Read(h => h._backing__Eldelin_Broker_Api_WorkBase_source);
    }
  }
}
