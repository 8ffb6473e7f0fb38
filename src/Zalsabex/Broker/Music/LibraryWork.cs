/*
 * Keeps one classical work in the in-memory library in step with its loaded data. Load and the
 * constructor apply a WorkLiteData record, re-key the work in the library's id and merge-key
 * indexes, and resolve its composers. OnAlive and OnDead retain or release the composers, period
 * and form while the work is referenced. OnCompute rebuilds the values derived from its
 * performances, such as images, counts, last plays, profile data and a quality score. Each mutator
 * calls WriteBarrier and marks the work dirty through the mutation environment before changing
 * state, and the interface members read values through Read.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Base;
using Zalsabex.Concurrency;
using Zalsabex;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Music;
namespace Zalsabex.Broker.Music;
/// <summary>
/// Equality of order between works is by WorkId alone, so two works with equal ids compare as equal
/// whatever their titles.
/// </summary>
public class LibraryWork : LibraryObject<LibraryWork>, WorkLite, IComparable<LibraryWork>, IToPersistentId<PersistentWorkId, TinyPersistentWorkId>, ISortableWork
{
  /// <summary>
  /// Static, so one handler list serves every LibraryWork instance, and OnChanged fires it for
  /// whichever work changed.
  /// </summary>
  static Event<Action<WorkLite>> ChangedEvent = new();
  long _workid;
  long? _roonworkid;
  long _timestamp;
  /// <summary>
  /// _removecomposerids lists composers to exclude even when they also appear in _composerids.
  /// </summary>
  CheapValueSet<long> _composerids, _removecomposerids;
  CheapSet<LibraryPerformer> _composers;
  string _title;
  LibraryPeriod _period;
  Instrumentation? _instrumentation;
  LibraryForm _form;
  NullDateValue _startdate, _enddate;
  string _sortkey, _filterkey;
  bool _isidentified, _isgloballyinteresting;
  int _dataquality;
  bool _hasworklevelmetadata;
  bool _isclassical;
  ShortList<long> _sourceids;
  CheapSet<Api.Image> _images;
  /// <summary>
  /// Starts as an empty array rather than null so the lookups below can scan it before the first
  /// Load or OnCompute.
  /// </summary>
  CatalogNumberData[] _catalognumbers = Array.Empty<CatalogNumberData>();
  internal LibraryProfileFavoriteBanData[] _profilefavoritebandata = Array.Empty<LibraryProfileFavoriteBanData>();
  internal LibraryProfileListenLaterData[] _profilelistenlaterdata = Array.Empty<LibraryProfileListenLaterData>();
  internal LibraryProfileLastPlay[] _lastplay = Array.Empty<LibraryProfileLastPlay>();
  CheapSet<LibraryPerformance> _performances;
  bool _isexportsupported;
  /// <summary>
  /// -1 stands for an unknown length; LengthSeconds maps it back to null.
  /// </summary>
  int _lengthseconds;
  CheapSet<string> _mergekeys;
  int _mergequality;
  int _perfcount, _perfcount_includinghidden;
  CheapSet<LibraryTag> _tags;
  double? _popularity;
  public LibraryWork(LibraryMutationEnv env, WorkLiteData work)
  {
    // A new work is dirtied with isnew: true. Reloads and Dirty use isnew: false.
    env.Dirty(this, isnew: true, DirtyFlag.Load);
    _Load(env, work);
  }

  public override void Dirty(LibraryMutationEnv env)
  {
    env.Dirty(this, isnew: false, DirtyFlag.Load);
  }

  public void Load(LibraryMutationEnv env, WorkLiteData work)
  {
    WriteBarrier();
    env.Dirty(this, isnew: false, DirtyFlag.Load);
    _Load(env, work);
  }

  /// <summary>
  /// Yields the cross product of composers and raw keys, skipping the unknown-composer placeholder,
  /// so a work with no resolvable composer yields no merge keys at all.
  /// </summary>
  public IEnumerable<WorkMergeKey> MergeKeys
  {
    get
    {
      foreach (var composer in _composers)
        if (!composer.IsUnknownComposer)
          foreach (var key in _mergekeys)
            yield return new WorkMergeKey(composer, key);
    }
  }

  /// <summary>
  /// Only a work with no source ids can be auto-merged.
  /// </summary>
  public bool CanAutoMerge => _sourceids.Count < 1;

  void _Load(LibraryMutationEnv env, WorkLiteData work)
  {
    // Re-indexes the primary id only when it changes, so a reload with the same id keeps its
    // existing library entry.
    if (work.WorkId != _workid)
    {
      env.Library.RemoveWorkById(_workid);
      _workid = work.WorkId;
      env.Library.InsertWorkById(_workid, this);
    }
    // Source ids equal to the primary id are skipped in both loops, so clearing or adding sources
    // never removes or duplicates the primary entry.
    foreach (long srcworkid in _sourceids)
      if (srcworkid != _workid)
        env.Library.RemoveWorkById(srcworkid);
    _sourceids = new(work.SourceWorkIds);
    foreach (long srcworkid in _sourceids)
      if (srcworkid != _workid)
        env.Library.InsertWorkById(srcworkid, this);
    // Releases the old composers, period and form before they are replaced; OnAlive at the end
    // retains the new ones, so reference counts stay balanced across a reload.
    if (HasReferences)
      OnDead(env);
    _roonworkid = work.ZalsabexWorkId;
    _title = env.Library.Dedupe(work.Title);
    _sortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(_title));
    _filterkey = env.Library.Dedupe(KeyNameHelper.DefaultFilterKey(_title));
    _period = env.Library.GetPeriod(work.Period);
    _startdate = work.CompositionStartDate;
    _enddate = work.CompositionEndDate;
    _isidentified = work.IsIdentified;
    _isgloballyinteresting = work.IsGloballyInteresting;
    // A null length is stored as -1.
    _lengthseconds = work.LengthSeconds ?? -1;
    // The merge keys from before the reload are captured here and diffed against the new set
    // further down, so the library index only gets the keys that were removed or added.
    var mergekeys = MergeKeys.ToSet();
    foreach (var composerid in _composerids)
      env.Library.RemovePerformerDependency(composerid, _workid);
    _composerids = new(work.ComposerIds);
    _removecomposerids = new(work.RemoveComposerIds);
    foreach (var composerid in _composerids)
      env.Library.AddPerformerDependency(composerid, _workid);
    // Composers must be resolved before the new merge keys are computed, because MergeKeys pairs
    // each composer with each key.
    _LoadComposers(env);
    _mergequality = work.MergeQuality;
    _mergekeys.Clear();
    foreach (var key in work.MergeKeys)
      _mergekeys.Add(env.Library.Dedupe(key));
    var newmergekeys = MergeKeys.ToSet();
    foreach (var remove in mergekeys.Except(newmergekeys))
      env.Library.RemoveWorkByMergeKey(remove, this);
    foreach (var add in newmergekeys.Except(mergekeys))
      env.Library.AddWorkByMergeKey(add, this);
    _instrumentation = work.Instrumentation != null ? new(env.Library, work.Instrumentation) : null;
    _catalognumbers = work.CatalogNumbers;
    _form = env.Library.GetForm(work.Form);
    _timestamp = 0;
    _popularity = work.Popularity;
    if (HasReferences)
      OnAlive(env);
  }

  /// <summary>
  /// Rebuilds _composers from the stored ids: ids that resolve to no performer, repeats and those
  /// in the remove list are skipped. If nothing is left, the unknown composer is added so the set
  /// is never empty. _isclassical becomes true if any kept composer is a classical composer.
  /// </summary>
  void _LoadComposers(LibraryMutationEnv env)
  {
    _composers.Clear();
    _isclassical = false;
    var remove = new List<LibraryPerformer>();
    foreach (var composerid in _removecomposerids)
    {
      var performer = env.Library.GetPerformerById(composerid, false, false);
      if (performer != null)
        remove.Add(performer);
    }
    var empty = true;
    foreach (var composerid in _composerids)
    {
      var performer = env.Library.GetPerformerById(composerid, false, false);
      if (performer != null && !_composers.Contains(performer) && !remove.Contains(performer))
      {
        if (performer.IsClassicalComposer)
          _isclassical = true;
        _composers.Add(performer);
        empty = false;
      }
    }
    if (empty)
      _composers.Add(env.Library.GetUnknownComposer());
  }

  internal int MergeQuality => _mergequality;

  /// <summary>
  /// Called when performer mappings change. It re-resolves the composers and moves the work between
  /// merge-key buckets, wrapping the change in OnDead and OnAlive so that retains follow the new
  /// composer set.
  /// </summary>
  public void UpdatePerformerMappings(LibraryMutationEnv env)
  {
    WriteBarrier();
    if (HasReferences)
      OnDead(env);
    var keys1 = MergeKeys.ToSet();
    env.Dirty(this, isnew: false, DirtyFlag.Load);
    _LoadComposers(env);
    var keys2 = MergeKeys.ToSet();
    foreach (var remove in keys1.Except(keys2))
      env.Library.RemoveWorkByMergeKey(remove, this);
    foreach (var add in keys2.Except(keys1))
      env.Library.AddWorkByMergeKey(add, this);
    if (HasReferences)
      OnAlive(env);
  }

  /// <summary>
  /// Each composer is retained and given this work, and is dirtied so its discrete queries are
  /// redone. Tags are dirtied for recompute because their derived values depend on the work's
  /// state.
  /// </summary>
  public override void OnAlive(LibraryMutationEnv env)
  {
    foreach (var performer in _composers)
    {
      env.Dirty(performer, isnew: false, DirtyFlag.Query_Discrete);
      env.Retain(performer);
      performer.AddWork(this);
    }
    if (_period != null)
      env.Retain(_period);
    if (_form != null)
      env.Retain(_form);
    foreach (var tag in _tags)
      env.Dirty(tag, isnew: false, DirtyFlag.Compute);
  }

  /// <summary>
  /// Mirrors OnAlive step for step, so a work that goes dead and comes alive again leaves the
  /// counts unchanged.
  /// </summary>
  public override void OnDead(LibraryMutationEnv env)
  {
    foreach (var performer in _composers)
    {
      env.Dirty(performer, isnew: false, DirtyFlag.Query_Discrete);
      env.Release(performer);
      performer.RemoveWork(this);
    }
    if (_period != null)
      env.Release(_period);
    if (_form != null)
      env.Release(_form);
    foreach (var tag in _tags)
      env.Dirty(tag, isnew: false, DirtyFlag.Compute);
  }

  protected override LibraryWork Copy() => (LibraryWork)MemberwiseClone();

  public void AddPerformance(LibraryPerformance performance)
  {
    WriteBarrier();
    _performances.Add(performance);
  }

  public void RemovePerformance(LibraryPerformance performance)
  {
    WriteBarrier();
    _performances.Remove(performance);
  }

  /// <summary>
  /// Every derived field is reset first, then rebuilt from scratch, so stale values from removed
  /// performances do not linger.
  /// </summary>
  public override void OnCompute(LibraryMutationEnv env)
  {
    WriteBarrier();
    _images.Clear();
    _isexportsupported = false;
    _lastplay = Array.Empty<LibraryProfileLastPlay>();
    _perfcount = _perfcount_includinghidden = 0;
    foreach (var performance in _performances)
    {
      // A performance with no tracks adds nothing: no image, no export flag, no plays, and it is
      // not counted in either performance count.
      if (performance.Tracks.Count < 1) continue;
      // The check comes before adding, so up to six distinct album images are gathered.
      if (_images.Count <= 5)
      {
        var image = performance.Tracks.First.Album.MainImage;
        if (image != null && !_images.Contains(image))
          _images.Add(image);
      }
      if (performance.IsExportSupported)
        _isexportsupported = true;
      if (performance._lastplay.Length > 0)
        _lastplay = LibraryUtils.AggregateMax(_lastplay, performance._lastplay);
      if (!performance.IsHidden)
        ++_perfcount;
      ++_perfcount_includinghidden;
    }
    _profilefavoritebandata = env.Library.LoadProfileFavoriteBanData(_workid, _sourceids);
    _profilelistenlaterdata = env.Library.LoadProfileListenLaterData(_workid, _sourceids);
    // Score example: an identified work (1+30) whose composer has an avatar (+8), with a period
    // and a form (+6), both dates (+6) and three performances (+10) scores 61. The result is
    // capped at 100.
    _hasworklevelmetadata = false;
    _dataquality = 1;
    if (IsIdentified) _dataquality += 30;
    if (_composers.Any(x => x.AvatarCount > 0)) _dataquality += 8;
    if (_period != null) { _dataquality += 3; _hasworklevelmetadata = true; }
    if (_form != null) { _dataquality += 3; _hasworklevelmetadata = true; }
    if (_startdate != NullDateValue.Empty) { _dataquality += 3; _hasworklevelmetadata = true; }
    if (_enddate != NullDateValue.Empty) { _dataquality += 3; _hasworklevelmetadata = true; }
    if (_performances.Count > 1) _dataquality += (_performances.Count - 1) * 5;
    _dataquality = Math.Min(100, _dataquality);
  }

  public IEnumerable<LibraryTrack> Tracks
  {
    get
    {
      foreach (var performance in _performances)
        foreach (var track in performance.Tracks)
          yield return track;
    }
  }

  public override string? ToString() => "LibraryWork[" + _workid + ", " + _title + ", by " + (_composers.IsEmpty ? "<none>" : string.Join(", ", _composers)) + "]";

  /// <summary>
  /// Keeps the raw long ids, whereas ToPersistentId below passes each id through TinySooid.Get.
  /// </summary>
  public TinyPersistentWorkId ToTinyPersistentId() => new()
  {
    BrokerId = ((Api.Broker)Modules.Core.Api).BrokerId,
    LibraryWorkId = _workid,
    ExternalWorkIds = _sourceids.ToList()
  };

  public PersistentWorkId ToPersistentId() => new()
  {
    BrokerId = ((Api.Broker)Modules.Core.Api).BrokerId,
    LibraryWorkId = TinySooid.Get(_workid),
    ExternalWorkIds = _sourceids.Select(x => TinySooid.Get(x)).ToList()
  };

  /// <summary>
  /// A match is either the same library id or any shared external id, so a persistent id from
  /// before a merge still finds the work.
  /// </summary>
  public bool Matches(TinyPersistentWorkId tpid)
  {
    if (tpid.LibraryWorkId != null && tpid.LibraryWorkId == _workid) return true;
    foreach (var x in tpid.ExternalWorkIds)
      foreach (var y in _sourceids)
        if (x == y) return true;
    return false;
  }

  public long WorkId => _workid;
  public long? ZalsabexWorkId => Read(self => self._roonworkid);
  public long Timestamp => _timestamp;
  /// <summary>
  /// Turns the -1 stored for an unknown length back into null.
  /// </summary>
  public int? LengthSeconds => _lengthseconds != -1 ? _lengthseconds : null;
  public CheapSet<LibraryPerformer> Composers => _composers;
  public string Title => _title;
  public LibraryPeriod Period => _period;
  public Instrumentation? Instrumentation => _instrumentation;
  public LibraryForm Form => _form;
  public NullDateValue CompositionStartDate => _startdate;
  public NullDateValue CompositionEndDate => _enddate;
  public bool IsIdentified => _isidentified;
  public string FilterKey => _filterkey;
  public string SortKey => _sortkey;
  public bool IsGloballyInteresting => _isgloballyinteresting;
  public CheapSet<LibraryPerformance> Performances => _performances;
  public CheapSet<Api.Image> Images => _images;
  public ShortList<long> SourceIds => _sourceids;
  public bool IsWorkInteresting => true;

  public bool IsClassicalWork => _isclassical;

  public bool IsExportSupported => _isexportsupported;

  public int DataQuality => _dataquality;

  public bool HasWorkLevelMetadata => _hasworklevelmetadata;

  public int PerformanceCount => _perfcount;

  /// <summary>
  /// A work counts as hidden when it has no visible performance with tracks, including when it has
  /// no performances at all.
  /// </summary>
  public bool IsHidden => _perfcount == 0;

  public int PerformanceCountIncludingHidden => _perfcount_includinghidden;

  public CheapSet<LibraryTag> Tags => _tags;
  public CatalogNumberData[] CatalogNumbers => _catalognumbers;
  public double? Popularity => _popularity;

  /// <summary>
  /// The end date wins when set; otherwise the start date; otherwise Empty.
  /// </summary>
  public NullDateValue CompositionDate =>
    CompositionEndDate != NullDateValue.Empty ? CompositionEndDate : CompositionStartDate != NullDateValue.Empty ? CompositionStartDate : NullDateValue.Empty;

  /// <summary>
  /// Takes the first performance in the set's own order. No ranking is applied here.
  /// </summary>
  internal LibraryPerformance? BestPerformance => Performances.FirstOrDefault();

  internal TransportDb.WorkMetadata ToTransportMetadata() => new()
  {
    WorkId = WorkId,
    Title = Title,
    Composers = Composers.Select(x => x.ToTransportMetadataForComposer()).ToList()
  };

  /// <summary>
  /// Returns the timestamp of the first favorite entry for the profile, or null when the profile
  /// has not marked it favorite.
  /// </summary>
  internal DateTime? GetIsFavoriteTimestamp(Guid profileid)
  {
    foreach (var fav in _profilefavoritebandata)
      if (fav.ProfileId == profileid && fav.IsFavorite)
        return fav.StateTimestamp;
    return null;
  }

  internal bool GetIsFavorite(Guid profileid) => _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsFavorite);
  internal bool GetIsBanned(Guid profileid) => _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsBanned);
  internal bool GetIsListenLater(Guid profileid) => _profilelistenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);
  internal int GetPlayCount(Guid profileid) => _lastplay.FirstOrDefault(x => x.ProfileId == profileid).PlayCount;
  internal DateTime? GetLastPlay(Guid profileid)
  {
    // Null means no play is recorded for that profile.
    foreach (var x in _lastplay)
      if (x.ProfileId == profileid)
        return x.LastPlay;
    return null;
  }

  public int CompareTo(LibraryWork other) => WorkId.CompareTo(other.WorkId);

  long WorkBase.WorkId => _workid;
  Api.Broker WorkBase.Broker => Modules.Core.Api;
  MediaSource WorkBase.Source => MediaSource.Library;
  DataList<PerformerLite> WorkLite.Composers => Read(self => self._composers.ToDataList<PerformerLite>());
  string WorkLite.Title => Read(self => self.Title);
  int? WorkLite.LengthSeconds => Read(self => self.LengthSeconds);
  string WorkLite.SortKey => Read(self => self.SortKey);
  DataList<TagLite> WorkLite.Tags => Read(self => self._tags.Select(x => ((TagLite)x)).ToDataList());
  string? WorkLite.Period => Read(self => self._period?.Name);
  Api.Instrumentation? WorkLite.Instrumentation => Read(self => self._instrumentation?.ToApi());
  string? WorkLite.Form => Read(self => self._form?.Name);
  NullDate WorkLite.CompositionStartDate => Read(self => self._startdate.ToNullDate());
  NullDate WorkLite.CompositionEndDate => Read(self => self._enddate.ToNullDate());
  DataList<Api.Image> WorkLite.Images => Read(self => self._images.ToDataList());
  Description? WorkLite.Description => null;
  int? WorkLite.PerformanceCount => Read(self => PerformanceCount);
  int? WorkLite.PerformanceCountIncludingHidden => Read(self => self.PerformanceCountIncludingHidden);
  bool WorkLite.IsWorkInteresting => Read(self => self.IsWorkInteresting);
  bool WorkLite.IsExportSupported => Read(self => self.IsExportSupported);
  bool WorkLite.HasWorkLevelMetadata => Read(self => self.HasWorkLevelMetadata);
  bool WorkLite.IsHidden => Read(self => self.IsHidden);
  ProfileData<bool> WorkLite.IsFavorite => Read(self => new IsFavoriteProfileData(_profilefavoritebandata));
  ProfileData<bool> WorkLite.IsBanned => Read(self => new IsBannedProfileData(_profilefavoritebandata));
  ProfileData<bool> WorkLite.IsListenLater => Read(self => new IsListenLaterPendingData(_profilelistenlaterdata));
  DataList<CatalogNumber> WorkLite.CatalogNumbers => Read(self => self._catalognumbers.Select(x => x.ToApi()).ToDataList());
  double? WorkLite.Popularity => Read(self => self._popularity);
  public DataList<long> SafeSourceIds => Read(self => self._sourceids.ToDataList());

  /// <summary>
  /// The first source id is taken as the external id, and null is returned when there are none.
  /// </summary>
  internal long? ExternalWorkId => SourceIds.Count > 0 ? SourceIds[0] : null;

  /// <summary>
  /// Returns early when the tag is already attached, so a repeat call neither copies the work nor
  /// dirties it.
  /// </summary>
  public void Associate(LibraryMutationEnv env, LibraryTag tag)
  {
    if (_tags.Contains(tag)) return;
    WriteBarrier();
    env.Dirty(this, isnew: false, DirtyFlag.Query_Discrete);
    _tags.Add(tag);
  }

  /// <summary>
  /// Likewise a no-op when the tag is absent.
  /// </summary>
  public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
  {
    if (!_tags.Contains(tag)) return;
    WriteBarrier();
    env.Dirty(this, isnew: false, DirtyFlag.Query_Discrete);
    _tags.Remove(tag);
  }

  public override void OnChanged() => FireEvent(ChangedEvent, h => h(this));
  public event Action<WorkLite> Changed { add => AddHandler(ChangedEvent, value); remove => RemoveHandler(ChangedEvent, value); }

  long ISortableWork.WorkId => _workid;
  string ISortableWork.SortKey => SortKey;
  NullDateValue ISortableWork.CompositionDate => CompositionDate;

  /// <summary>
  /// A single composer's filter key is used as is. For several composers, their keys are joined
  /// with spaces and normalized again through DefaultFilterKey.
  /// </summary>
  string ISortableWork.GetComposersFilterKey(SortEnv env)
  {
    if (_composers.Count == 1)
      return ((ISortablePerformer)_composers.First()).GetFilterKey(env);
    var x = _composers.Select(c => ((ISortablePerformer)c).GetFilterKey(env));
    return KeyNameHelper.DefaultFilterKey(string.Join(" ", x));
  }

  /// <summary>
  /// Sets SortAsComposer on the shared env before asking performers for keys, and leaves it set for
  /// the caller. Multiple keys are joined with spaces in composer-set order, with no further
  /// normalization.
  /// </summary>
  string ISortableWork.GetComposersSortKey(SortEnv env)
  {
    env.SortAsComposer = true;
    if (_composers.Count == 1)
      return ((ISortablePerformer)_composers.First).GetComposerSortKey(env);
    var k = new string[_composers.Count];
    int i = 0;
    foreach (var c in _composers)
      k[i++] = ((ISortablePerformer)c).GetComposerSortKey(env);
    return string.Join(" ", k);
  }

  /// <summary>
  /// Hidden performances are counted only when the sort env asks for them.
  /// </summary>
  int? ISortableWork.GetPerformanceCount(SortEnv env) => env.IncludeHidden ? _perfcount_includinghidden : _perfcount;
  string? ISortableWork.PeriodSortKey => Period?.SortKey;
  string? ISortableWork.FormSortKey => Form?.SortKey;
  string? ISortableWork.InstrumentationSortKey => Instrumentation?.SortKey;
  string? ISortableWork.GetLocalizedPeriodSortKey(string language) => Period?.GetLocalizedSortKey(language);
  string? ISortableWork.GetLocalizedFormSortKey(string language) => Form?.GetLocalizedSortKey(language);
  string? ISortableWork.GetLocalizedInstrumentationSortKey(string language) => Instrumentation?.GetLocalizedSortKey(language);
}
