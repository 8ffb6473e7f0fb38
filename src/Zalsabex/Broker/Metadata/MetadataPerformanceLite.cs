/*
 * Holds a performance built from a metadata service Performance: its id, source, work, length,
 * track count and completeness. The constructor and Load both copy these values through _Load, and
 * Load also calls WriteBarrier(false) first and OnChanged afterwards. The changing fields are read
 * through Read, while the flags, credits, location and dates return fixed values. Instances are
 * ordered by performance id.
 */
using System;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.ServiceProxies.MetadataService2;
using Performance = Zalsabex.ServiceProxies.MetadataService2.Performance;
using Credit = Zalsabex.Broker.Api.Credit;

namespace Zalsabex.Broker.Metadata {
  public class MetadataPerformanceLite : SharedObject<MetadataPerformanceLite,MediaThread>, PerformanceLite, IComparable<MetadataPerformanceLite> {
    readonly long _performanceid;
    readonly MediaSource _source;
    WorkLite _work;
    int? _lengthseconds;
    int _trackcount;
    bool? _iscomplete;

    internal MetadataPerformanceLite(Context metacx, Performance performance) {
      // The service id is wrapped in a Sooid and reduced to a long by TinySooid; this id and the
      // source are set only here and never change.
      _performanceid = TinySooid.Get(new Sooid(performance.performanceId));
      _source = metacx.Source;
      _Load(metacx, performance);
    }

    internal void Load(Context metacx, Performance performance) {
      // WriteBarrier comes before any field is written, and OnChanged comes after the last one, so
      // Changed handlers see all four new values.
      WriteBarrier(false);
      _Load(metacx, performance);
      OnChanged();
    }
    protected override MetadataPerformanceLite Copy() {
      return (MetadataPerformanceLite)MemberwiseClone();
    }
    void _Load(Context metacx, Performance performance) {
      _work = metacx.GetWorkLite(new Sooid(performance.workId));
      _lengthseconds = performance.lengthSeconds;
      // A missing track count becomes 0, while a missing length or completeness stays null.
      _trackcount = performance.trackCount ?? 0;
      _iscomplete = performance.isComplete;
    }
    // member functions
    public long PerformanceId { get { return _performanceid; } }
    public Zalsabex.Broker.Api.Broker Broker { get { return Modules.Core.Api; } }
    public MediaSource Source { get { return _source; } }
    public WorkLite Work { get { return Read(self => self._work); } }
    public int? LengthSeconds { get { return Read(self => self._lengthseconds); } }
    public bool IsHidden {get {return false;}}
    public bool IsExportSupported {get {return false;}}

    public int TrackCount { get { return Read(self => self._trackcount); } }
    public bool? IsComplete { get { return Read(self => self._iscomplete); } }
    public bool IsPick {get {return false;}}
    public DataList<Credit> Credits {get {return EmptyDataList<Credit>.Instance;} }

    public string Location { get { return null ; } }
    public NullDate StartDate { get { return null ; } }
    public NullDate EndDate { get { return null ; } }



    /// <summary>
    /// Only PerformanceId is compared, so two instances with the same id sort as equal.
    /// </summary>
    public int CompareTo(MetadataPerformanceLite other) { return PerformanceId.CompareTo(other.PerformanceId); }
    public override string ToString() {
      return "MetadataPerformanceLite[" + _performanceid + ", " + _work + "]";
    }

    // changed event shenanigans

    internal void OnChanged() { FireEvent(ChangedEvent, h=>h(this)); }
    /// <summary>
    /// The field is static, so a single event object serves every instance, and OnChanged passes
    /// the firing instance to the handlers.
    /// </summary>
    static Event<Action<PerformanceLite>> ChangedEvent = new Event<Action<PerformanceLite>>();
    public event Action<PerformanceLite> Changed {
      add    { AddHandler(ChangedEvent,value); }
      remove { RemoveHandler(ChangedEvent,value); }
    }
  }
}
