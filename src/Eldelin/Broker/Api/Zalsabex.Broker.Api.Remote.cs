/*
 * Client-side proxy for a remote performance object, identified by an object id within a remoting
 * context, that caches property values decoded from a byte buffer. Populate walks tagged entries
 * in the buffer: each entry starts with a flex-int key that indexes a PropertyMapping table, and
 * the mapping's LocalId selects which cached field to fill. On a non-initial Populate, the proxy
 * first calls WriteBarrier(false) and Reset, then decodes the entries, then fires Changed to the
 * registered handlers. Every getter goes through base.Read with a delegate that receives the
 * proxy, and Copy gives the SharedObject base a memberwise clone.
 */
using System;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex;

namespace Eldelin.Broker.Api
{
  public class Eldelin_Broker_Api_PerformanceLite_Proxy : SharedObject<Eldelin_Broker_Api_PerformanceLite_Proxy, RemotingThread>, IReferenceTypeProxy, PerformanceLite, PerformanceBase, FavoriteLite
  {
    /// <summary>
    /// Used to resolve reference-typed property values from the buffer and exposed as the proxy's
    /// Context.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Exposed as ObjectId and set only by the constructor.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// The backing fields below are written only by Populate and cleared only by Reset; outside
    /// code reaches them only through the Read-wrapped getters.
    /// </summary>
    private WorkLite _backing__Eldelin_Broker_Api_PerformanceLite_work;
    private int? _backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds;
    private bool _backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported;
    private int _backing__Eldelin_Broker_Api_PerformanceLite_trackcount;
    private bool _backing__Eldelin_Broker_Api_PerformanceLite_ishidden;
    private bool? _backing__Eldelin_Broker_Api_PerformanceLite_iscomplete;
    private bool _backing__Eldelin_Broker_Api_PerformanceLite_ispick;
    private string _backing__Eldelin_Broker_Api_PerformanceLite_location;
    private NullDate _backing__Eldelin_Broker_Api_PerformanceLite_startdate;
    private NullDate _backing__Eldelin_Broker_Api_PerformanceLite_enddate;
    private DataList<Credit> _backing__Eldelin_Broker_Api_PerformanceLite_credits;
    private long _backing__Eldelin_Broker_Api_PerformanceBase_performanceid;
    private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_PerformanceBase_broker;
    private MediaSource _backing__Eldelin_Broker_Api_PerformanceBase_source;
    
    internal Eldelin_Broker_Api_PerformanceLite_Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }
    
    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the same context and the same references for
    /// work, credits and broker.
    /// </summary>
    protected override Eldelin_Broker_Api_PerformanceLite_Proxy Copy()
    {
      Eldelin_Broker_Api_PerformanceLite_Proxy clone = ((Eldelin_Broker_Api_PerformanceLite_Proxy)base.MemberwiseClone());
      return clone;
    }
    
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
    /// Returns every cached field to its default: nullable values become null, references null,
    /// bools false and numbers 0. A non-initial update that omits a property therefore leaves it at
    /// the default rather than at its previous value.
    /// </summary>
    internal void Reset()
    {
      _backing__Eldelin_Broker_Api_PerformanceLite_work = default(WorkLite);
      _backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds = default(int? );
      _backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported = default(bool);
      _backing__Eldelin_Broker_Api_PerformanceLite_trackcount = default(int);
      _backing__Eldelin_Broker_Api_PerformanceLite_ishidden = default(bool);
      _backing__Eldelin_Broker_Api_PerformanceLite_iscomplete = default(bool? );
      _backing__Eldelin_Broker_Api_PerformanceLite_ispick = default(bool);
      _backing__Eldelin_Broker_Api_PerformanceLite_location = default(string);
      _backing__Eldelin_Broker_Api_PerformanceLite_startdate = default(NullDate);
      _backing__Eldelin_Broker_Api_PerformanceLite_enddate = default(NullDate);
      _backing__Eldelin_Broker_Api_PerformanceLite_credits = default(DataList<Credit>);
      _backing__Eldelin_Broker_Api_PerformanceBase_performanceid = default(long);
      _backing__Eldelin_Broker_Api_PerformanceBase_broker = default(Zalsabex.Broker.Api.Broker);
      _backing__Eldelin_Broker_Api_PerformanceBase_source = default(MediaSource);
    }
    
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      // An initial population fills a fresh proxy, so it needs neither the barrier nor the reset.
      if (!(initial))
      {
        base.WriteBarrier(false);
        Reset();
      }
      
      int k;
      // A key of 0 ends the entry list, so 0 is never a property key and props[0] is never used
      // here.
      while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
        // The wire key is translated through the mapping, so the switch works on local ids and not
        // on wire numbering; for example, wire key 5 may map to LocalId 12 and fill the
        // performance id.
        PropertyMapping p = props[k];
        switch (p.LocalId)
        {
          case 1:
            // Reference values are resolved by the context, and the cast throws
            // InvalidCastException if the returned object is not a WorkLite.
            _backing__Eldelin_Broker_Api_PerformanceLite_work = ((WorkLite)(_cx.GetObject(r, ref pos)));
            break;
          case 2:
            _backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
            break;
          case 3:
            _backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported = RemotingUtils.ReadBoolean(r, ref pos);
            break;
          case 4:
            _backing__Eldelin_Broker_Api_PerformanceLite_trackcount = RemotingUtils.ReadInteger(r, ref pos);
            break;
          case 5:
            _backing__Eldelin_Broker_Api_PerformanceLite_ishidden = RemotingUtils.ReadBoolean(r, ref pos);
            break;
          case 6:
            _backing__Eldelin_Broker_Api_PerformanceLite_iscomplete = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
          case 7:
            _backing__Eldelin_Broker_Api_PerformanceLite_ispick = RemotingUtils.ReadBoolean(r, ref pos);
            break;
          case 8:
            _backing__Eldelin_Broker_Api_PerformanceLite_location = RemotingUtils.ReadString(r, ref pos);
            break;
          case 9:
            // An integer is read and discarded before the NullDate reader runs; it still advances
            // pos, so dropping this read would misalign the date and every entry after it. Case 10
            // does the same.
            RemotingUtils.ReadInteger(r, ref pos);
            // The NullDate is decoded by a shared custom-value reader rather than by a
            // RemotingUtils primitive.
            _backing__Eldelin_Broker_Api_PerformanceLite_startdate = ((ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
            break;
          case 10:
            RemotingUtils.ReadInteger(r, ref pos);
            _backing__Eldelin_Broker_Api_PerformanceLite_enddate = ((ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
            break;
          case 11:
            // Credits come back through the context like other reference values, not as an inline
            // list.
            _backing__Eldelin_Broker_Api_PerformanceLite_credits = ((DataList<Credit>)(_cx.GetObject(r, ref pos)));
            break;
          case 12:
            _backing__Eldelin_Broker_Api_PerformanceBase_performanceid = RemotingUtils.ReadLong(r, ref pos);
            break;
          case 13:
            _backing__Eldelin_Broker_Api_PerformanceBase_broker = ((Zalsabex.Broker.Api.Broker)(_cx.GetObject(r, ref pos)));
            break;
          case 14:
            // The enum is read as a plain integer and cast, so any integer yields a MediaSource
            // value, even one that names no member.
            _backing__Eldelin_Broker_Api_PerformanceBase_source = ((MediaSource)(RemotingUtils.ReadInteger(r, ref pos)));
            break;
          default:
            // Unrecognised local ids are skipped through the mapping so the position stays aligned
            // for the next key.
            p.Skip(r, ref pos);
            break;
        }
      }
      
      // The event fires only after every entry is decoded, so handlers see the complete new state;
      // an initial population raises nothing.
      if (!(initial))
      {
        // Each handler registered under the static Changed key is invoked through
        // InvokeChangedHandler.
        base.FireEvent<Action<PerformanceLite>>(Eldelin_Broker_Api_PerformanceLite_ChangedEvent, delegate (Action<PerformanceLite> h)
        {
          InvokeChangedHandler(h);
        });
      }
    }
    
    /// <summary>
    /// No event ids are handled, so every id throws MissingEventException naming that id; Changed
    /// is raised only from Populate.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      switch (eid)
      {
        default:
          throw new MissingEventException("unknown event id: " + eid.ToString());
      }
    }
    
    /// <summary>
    /// Handlers are stored by the base, keyed by the static Changed event object.
    /// </summary>
    event Action<PerformanceLite> Zalsabex.Broker.Api.PerformanceLite.Changed
    {
      add 
      {
        base.AddHandler<Action<PerformanceLite>>(Eldelin_Broker_Api_PerformanceLite_ChangedEvent, value);
      }
      remove 
      {
        base.RemoveHandler<Action<PerformanceLite>>(Eldelin_Broker_Api_PerformanceLite_ChangedEvent, value);
      }
    }
    
    /// <summary>
    /// Each getter reads its field through base.Read, and the delegate reads from the self argument
    /// it is given, not from this.
    /// </summary>
    WorkLite Zalsabex.Broker.Api.PerformanceLite.Work
    {
      get 
      {
        return base.Read<WorkLite>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_work;
        });
      }
    }
    
    /// <summary>
    /// Null means the length was absent or reset, not zero.
    /// </summary>
    int? Zalsabex.Broker.Api.PerformanceLite.LengthSeconds
    {
      get 
      {
        return base.Read<int? >(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds;
        });
      }
    }
    
    bool Zalsabex.Broker.Api.PerformanceLite.IsExportSupported
    {
      get 
      {
        return base.Read<bool>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported;
        });
      }
    }
    
    int Zalsabex.Broker.Api.PerformanceLite.TrackCount
    {
      get 
      {
        return base.Read<int>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_trackcount;
        });
      }
    }
    
    bool Zalsabex.Broker.Api.PerformanceLite.IsHidden
    {
      get 
      {
        return base.Read<bool>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_ishidden;
        });
      }
    }
    
    /// <summary>
    /// Null means the flag was absent or reset, which differs from false.
    /// </summary>
    bool? Zalsabex.Broker.Api.PerformanceLite.IsComplete
    {
      get 
      {
        return base.Read<bool? >(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_iscomplete;
        });
      }
    }
    
    bool Zalsabex.Broker.Api.PerformanceLite.IsPick
    {
      get 
      {
        return base.Read<bool>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_ispick;
        });
      }
    }
    
    string Zalsabex.Broker.Api.PerformanceLite.Location
    {
      get 
      {
        return base.Read<string>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_location;
        });
      }
    }
    
    NullDate Zalsabex.Broker.Api.PerformanceLite.StartDate
    {
      get 
      {
        return base.Read<NullDate>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_startdate;
        });
      }
    }
    
    NullDate Zalsabex.Broker.Api.PerformanceLite.EndDate
    {
      get 
      {
        return base.Read<NullDate>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_enddate;
        });
      }
    }
    
    /// <summary>
    /// Returns the list reference held by the proxy; Reset sets it to null.
    /// </summary>
    DataList<Credit> Zalsabex.Broker.Api.PerformanceLite.Credits
    {
      get 
      {
        return base.Read<DataList<Credit>>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceLite_credits;
        });
      }
    }
    
    /// <summary>
    /// Stays 0 until an entry with local id 12 arrives, and returns to 0 after a reset.
    /// </summary>
    long Zalsabex.Broker.Api.PerformanceBase.PerformanceId
    {
      get 
      {
        return base.Read<long>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceBase_performanceid;
        });
      }
    }
    
    /// <summary>
    /// Resolved through the context during Populate, so it is whatever object the context returned
    /// for that entry.
    /// </summary>
    Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.PerformanceBase.Broker
    {
      get 
      {
        return base.Read<Zalsabex.Broker.Api.Broker>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceBase_broker;
        });
      }
    }
    
    /// <summary>
    /// Holds whatever integer was cast during Populate, and becomes the enum's default after a
    /// reset.
    /// </summary>
    MediaSource Zalsabex.Broker.Api.PerformanceBase.Source
    {
      get 
      {
        return base.Read<MediaSource>(delegate (Eldelin_Broker_Api_PerformanceLite_Proxy self)
        {
          return self._backing__Eldelin_Broker_Api_PerformanceBase_source;
        });
      }
    }
    
    /// <summary>
    /// Static, so one event key is shared by every proxy of this type, while handlers are added and
    /// removed through each instance's base.
    /// </summary>
    private static Eldelin.Concurrency.Event<Action<PerformanceLite>> Eldelin_Broker_Api_PerformanceLite_ChangedEvent = new Eldelin.Concurrency.Event<Action<PerformanceLite>>();
    
    /// <summary>
    /// Passes the proxy typed as PerformanceLite, so each handler receives the interface view of
    /// the object that changed.
    /// </summary>
    private void InvokeChangedHandler(Action<PerformanceLite> h)
    {
      h(((PerformanceLite)(this)));
    }
  }
}
