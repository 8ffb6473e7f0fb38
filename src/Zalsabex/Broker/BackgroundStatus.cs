/*
 * Holds the observable state of the broker's background jobs. Generic progress statuses are built
 * on BackgroundStatus<T>, and ImportStatus keeps separate counters. Each change is posted through
 * the SharedObject base, calls WriteBarrier before writing fields, and then fires Changed; getters
 * go through Read. Progress that really advanced stamps the optional activity marker.
 * NetworkBackoff reports stalls through IStallStatus. ImportStatus fires ImportsCompleted at most
 * once per 30 seconds and gathers the completions in between.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker
{
/// <summary>
/// T names the concrete subclass so Copy can return it typed; each closed type also gets its own
/// static ChangedEvent.
/// </summary>
public class BackgroundStatus<T> : SharedObject<T, MiscThread>, BackgroundStatusWithProgress, NetworkBackoff.IStallStatus
                                   where T : BackgroundStatus<T>
{
   /// <summary>
   /// Optional: when it is left null, the ?. calls skip stamping.
   /// </summary>
   internal BackgroundActivityMarker ActivityMarker { get; init; }

   /// <summary>
   /// MemberwiseClone copies every field shallowly, so a copy shares the same ActivityMarker
   /// instance.
   /// </summary>
   protected override T Copy()
   {
      return (T)MemberwiseClone();
   }

   public bool IsWorking => Read(self => self._isworking);
   public bool IsInitializing => Read(self => self._isinitializing);
   /// <summary>
   /// Only the first call changes anything. Once _isinitializing is false, later calls post a no-op
   /// and fire no Changed.
   /// </summary>
   public void Initialized()
   {
      Post(()=>
      {
         if(_isinitializing)
         {
            WriteBarrier();
            _isinitializing = false;
            OnChanged();
         }
      });
   }

   public void Update(bool isworking)
   {
      Post(()=>
      {
         WriteBarrier();
         _isworking = isworking;
         OnChanged();
      });
   }

   public int TotalItems => Read(self => self._totalitems);
   public int CompletedItems => Read(self => self._completeditems);
   public bool IsStalledOnNetwork => Read(self => self._isstalledonnetwork);

   /// <summary>
   /// Example, starting from (10, 5): an update of (10, 6) stamps activity and leaves working true.
   /// (10, 10) leaves working false. (0, 0) counts as progress only when the previous total was
   /// above zero.
   /// </summary>
   public void Update(int totalitems, int completeditems)
   {
      Post(()=>
      {
         WriteBarrier();
         // Progress is completeditems rising (or both total and completed
         // resetting to zero), so stamping here records the latest real progress.
         // Stamped by type name, so new status types get the activity stamp for free.
         bool progressed = completeditems > _completeditems
                           || (totalitems == 0 && completeditems == 0 && _totalitems > 0);
         _totalitems = totalitems;
         _completeditems = completeditems;
         if(progressed) ActivityMarker?.Stamp(GetType().Name);
         // Working is derived as remaining items above zero and set through Update(bool), which
         // posts its own change and fires Changed.
         Update((totalitems - completeditems) > 0);
      });
   }

   void NetworkBackoff.IStallStatus.OnStallChanged(NetworkBackoff backoff)
   {
      // IsStalled is read before posting, so the posted change records the state at notification
      // time.
      bool stalled = backoff.IsStalled;
      Post(() =>
           {
              WriteBarrier();
              _isstalledonnetwork = stalled;
              OnChanged();
           });
   }
   
   public event Action<BackgroundStatus> Changed
   {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
   }

   protected void OnChanged() => FireEvent(ChangedEvent, h => h(this));

   private static readonly Event<Action<BackgroundStatus>>
      ChangedEvent = new Event<Action<BackgroundStatus>>();

   private bool _isinitializing = true;
   private bool _isworking;
   private int _totalitems;
   private int _completeditems;
   private bool _isstalledonnetwork;
}

/// <summary>
/// Kept apart from BackgroundStatus&lt;T&gt; because imports track three counters that change by
/// deltas rather than being set outright.
/// </summary>
public class ImportStatus : SharedObject<ImportStatus, MiscThread>, Zalsabex.Broker.Api.ImportStatus, NetworkBackoff.IStallStatus
{
   internal BackgroundActivityMarker ActivityMarker { get; init; }

   protected override ImportStatus Copy()
   {
      return (ImportStatus)MemberwiseClone();
   }

   public void Initialized()
   {
      Post(()=>
      {
         if(_isinitializing)
         {
            WriteBarrier();
            _isinitializing = false;
            OnChanged();
         }
      });
   }

   public bool IsWorking { get { return Read(self => self._isworking); } }
   public bool IsInitializing { get { return Read(self => self._isinitializing); } }
   public int TotalItems { get { return Read(self => self._totalitems); } }
   public int ImportedItems { get { return Read(self => self._importeditems); } }
   public int IdentifiedItems { get { return Read(self => self._identifieditems); } }
   public bool IsStalledOnNetwork { get { return Read(self => self._isstalledonnetwork); } }

   /// <summary>
   /// Every argument is a delta, and null means zero. Example: Update(addeditems: 2), then
   /// Update(importeditems: 2), then Update(identifieditems: 2) leaves all three counters at 2.
   /// That counts as a finished batch: 2 goes into the pending count and the counters reset to 0.
   /// </summary>
   public void Update(int? addeditems = null, int? removeditems = null,
                      int? importeditems = null, int? identifieditems = null)
   {
      Post(()=>
      {
         WriteBarrier();
         // Activity stamp: only a real nonzero progress counter counts as background
         // work - not the zero / reset events.
         if((importeditems ?? 0) > 0 || (identifieditems ?? 0) > 0)
            ActivityMarker?.Stamp(GetType().Name);
         _totalitems += (addeditems ?? 0) - (removeditems ?? 0);
         _importeditems += (importeditems ?? 0);
         _identifieditems += (identifieditems ?? 0);
         // This is checked on every call; when all three counters are zero it also matches, adding
         // 0 and still running MaybeNotifyCompleted.
         if(_totalitems == _importeditems && _totalitems == _identifieditems)
         {
            // Collected but not yet reported. Notified deferred and bounded (see
            // MaybeNotifyCompleted) rather than once per completion.
            _pending_notify_items += _totalitems;
            MaybeNotifyCompleted();
            _totalitems = _identifieditems = _importeditems = 0;
         }
         // Computed after the possible reset, so a finished batch leaves this false.
         _isworking = (_importeditems != _totalitems || _identifieditems != _totalitems);
         // When the exitafterimport command line option is present, the process closes and exits
         // with code 0 once nothing is left to import.
         if(true != _isworking && CommandLine.Get("exitafterimport") != null)
         {
            Modules.Core.CloseForExit();
            Zalsabex.AppEnvironment.Exit(0);
         }
         OnChanged();
      });
   }

   void NetworkBackoff.IStallStatus.OnStallChanged(NetworkBackoff backoff)
   {
      bool stalled = backoff.IsStalled;
      Post(() =>
           {
              WriteBarrier();
              _isstalledonnetwork = stalled;
              OnChanged();
           });
   }

   // At most one ImportsCompleted per NotifyInterval. Completions in between are
   // collected and reported together by a deferred notification.
   private static readonly TimeSpan NotifyInterval = TimeSpan.FromSeconds(30);
   // Last firing.
   private DateTime? _lastnotify;
   // Completed since the last firing, reported in the next firing.
   private int _pending_notify_items;
   private int _seq; // a pending deferred notify is current only while this is unchanged

   // Runs inside a Post() block, so no locks are required. Notify immediately if
   // past NotifyInterval since the last firing; otherwise (re)arm a timer at
   // last + NotifyInterval so completions after a burst aren't lost.
   private void MaybeNotifyCompleted()
   {
      DateTime now = RealTime.UtcNow;
      if(_lastnotify == null || (now - _lastnotify.Value) > NotifyInterval)
      {
         Eldelin.Debug.WriteInfo("[importstatus] notifying {0} imports completed", _pending_notify_items);
         // Reports everything collected so far, including completions deferred by earlier calls,
         // and starts a new interval.
         OnImportsCompleted(_pending_notify_items);
         _pending_notify_items = 0;
         _lastnotify = now;
         return;
      }
      // Each deferral bumps _seq, so only the most recently armed timer acts; older timers see a
      // changed value and do nothing.
      ++_seq;
      int seq = _seq;
      // Example: a firing at t=0, then completions at t=10s and t=20s. These arm timers for 20s
      // and 10s. Only the second passes the seq check, and it reports both counts in one firing
      // once the interval has passed.
      DateTime due = _lastnotify.Value + NotifyInterval;
      CallingThread.Current.AddOneShotTimer(due - now, () =>
      {
         if(seq == _seq) MaybeNotifyCompleted();
      });
   }

   protected void OnImportsCompleted(int num) => FireEvent(ImportsCompletedEvent, h => h(this, num));
   /// <summary>
   /// Handlers receive the status and the number of items completed since the previous firing.
   /// </summary>
   public event Action<Zalsabex.Broker.Api.ImportStatus, int> ImportsCompleted
   {
      add => AddHandler(ImportsCompletedEvent, value);
      remove => RemoveHandler(ImportsCompletedEvent, value);
   }
   private static readonly Event<Action<Zalsabex.Broker.Api.ImportStatus, int>>
      ImportsCompletedEvent = new Event<Action<Zalsabex.Broker.Api.ImportStatus, int>>();

   protected void OnChanged() => FireEvent(ChangedEvent, h => h(this));

   public event Action<BackgroundStatus> Changed
   {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
   }

   private static readonly Event<Action<BackgroundStatus>>
      ChangedEvent = new Event<Action<BackgroundStatus>>();

   private bool _isinitializing = true;
   private bool _isworking;
   private int _totalitems;
   private int _importeditems;
   private int _identifieditems;
   private bool _isstalledonnetwork;
}

public class MetadataImprovementStatus : BackgroundStatus<MetadataImprovementStatus>, Zalsabex.Broker.Api.MetadataImprovementStatus
{
   /// <summary>
   /// Read directly, unlike the base getters that go through Read.
   /// </summary>
   public MetadataImprovementState State => _state;

   public void Update(MetadataImprovementState state, int totalitems, int completeditems)
   {
      Post(()=>
      {
         WriteBarrier();
         _state = state;
         // Sets the state first, then runs the base progress update, which posts again and fires
         // Changed through Update(bool).
         Update(totalitems, completeditems);
      });
   }

   private MetadataImprovementState _state;
}

public class ServiceLibrarySyncStatus : BackgroundStatus<ServiceLibrarySyncStatus>, Zalsabex.Broker.Api.ServiceLibrarySyncStatus
{
   public DateTime? LastSyncTime => Read(self => self._lastsynctime);

   public void UpdateLastSyncTime(DateTime? lastsynctime)
   {
      Post(() =>
      {
         // An unchanged time returns early, so Changed fires only on a real change.
         if(_lastsynctime == lastsynctime) return;
         WriteBarrier();
         _lastsynctime = lastsynctime;
         OnChanged();
      });
   }

   private DateTime? _lastsynctime;
}

/// <summary>
/// These add nothing to the base, but each is its own closed type. Each therefore has its own
/// ChangedEvent and stamps activity under its own type name.
/// </summary>
public class ReIdentifyStatus : BackgroundStatus<ReIdentifyStatus>, Zalsabex.Broker.Api.ReIdentifyStatus {}

public class ReTagExtractStatus : BackgroundStatus<ReTagExtractStatus>, Zalsabex.Broker.Api.ReTagExtractStatus {} 

public class AudioAnalysisStatus : BackgroundStatus<AudioAnalysisStatus>, Zalsabex.Broker.Api.AudioAnalysisStatus {}

public class MetadataUpdateStatus : BackgroundStatus<MetadataUpdateStatus>, Zalsabex.Broker.Api.MetadataUpdateStatus {}

public class AdditionalImageRetrievalStatus : BackgroundStatus<AdditionalImageRetrievalStatus>, Zalsabex.Broker.Api.AdditionalImageRetrievalStatus {}

}
