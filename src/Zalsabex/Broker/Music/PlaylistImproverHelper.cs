/*
 * Keeps, for one playlist, the published results of four improvers (match unavailable, match to
 * library, remove duplicates, upgrade quality) and a notification badge count, recalculating them
 * in passes. Refresh, SyncWithItems, Revalidate and streaming-preference invalidation each post a
 * request that asks the pass state for a decision built from a results key, and StartPass acts on
 * that decision by cancelling any running pass and launching RefreshImprovers with a fresh token.
 * RefreshImprovers runs the four improvers concurrently, chooses what to publish for each, counts
 * unseen improved item ids and publishes everything together only if its sequence is still
 * current. Property getters read through Read, and writes happen inside posted callbacks after
 * WriteBarrier, with OnChanged firing the Changed event after a pass starts, publishes or fails.
 * Dispose marks the helper disposed, cancels the pass and unsubscribes from streaming-preference
 * changes.
 */
namespace Zalsabex.Broker.Music;

public class PlaylistImproverHelper
	: Zalsabex.Concurrency.SharedObject<PlaylistImproverHelper
			, MediaThread>
		, Zalsabex.Broker.Api.PlaylistImproverHelper
		, System.IDisposable
{
	/// <summary>
	/// Static, so this one event object is shared by every helper instance; handlers are attached
	/// through the base AddHandler/RemoveHandler with it, and OnChanged fires it passing the
	/// raising helper.
	/// </summary>
	private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.PlaylistImproverHelper>> ChangedEvent =
		new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.PlaylistImproverHelper>>()
	;

    /// <summary>
    /// Explicit interface implementation, so Changed can only be subscribed to through the Api
    /// interface type.
    /// </summary>
    event Action<Zalsabex.Broker.Api.PlaylistImproverHelper>
        Zalsabex.Broker.Api.PlaylistImproverHelper.Changed
    {
        add
		{
            AddHandler(ChangedEvent, value);
        }

        remove
        {
            RemoveHandler(ChangedEvent, value);
        }
    }

    public int NotificationBadgeCount
    {
        get
        {
            // The static lambda captures nothing, so the field is only reached through the self
            // instance the base Read passes in.
            return Read(static self => self._notificationBadgeCount);
        }
    }

    public bool IsLoading
    {
        get
        {
            // Loading is taken from the pass state, not tracked in a field of its own.
            return Read(static self => self._passState.IsLoading);
        }
    }

    public Zalsabex.Broker.Api.PlaylistImprover MatchUnavailable
    {
        get
        {
            return Read(static self => self._matchUnavailable);
        }
    }

    public Zalsabex.Broker.Api.PlaylistImprover UpgradeQuality
    {
        get
        {
            return Read(static self => self._upgradeQuality);
        }
    }

    public Zalsabex.Broker.Api.PlaylistImprover RemoveDuplicates
    {
        get
        {
            return Read(static self => self._removeDuplicates);
        }
    }

    public Zalsabex.Broker.Api.PlaylistImprover MatchToLibrary
    {
        get
        {
            return Read(static self => self._matchToLibrary);
        }
    }

    public int SequenceNumber
    {
        get
        {
            // RefreshImprovers captures this sequence at start and compares it again before
            // publishing, so results of a pass overtaken by a newer one are dropped.
            return Read(static self => self._passState.Sequence);
        }
    }

    /// <summary>
    /// Per-pass holder for one improver kind: the instance the factory made and whether its
    /// callback reported Success; a class so the local functions and the later ChoosePublished
    /// calls share the same object.
    /// </summary>
    private sealed class ImproverSlot
    {
        public PlaylistImprover Instance;

        public bool Succeeded;
    }

    /// <summary>
    /// Number of debug rows collected before each log write.
    /// </summary>
    private const int DebugBatchSize = 256;

    private readonly Zalsabex.Logging.Logger Log;

    private bool _disposed;
    /// <summary>
    /// Each transition on the pass state returns a decision, and the code stores decision.State
    /// back into this field.
    /// </summary>
    private PlaylistImproverPassState _passState = PlaylistImproverPassState.Initial;
    /// <summary>
    /// Token source of the running pass, or null when none runs; StartPass replaces it and
    /// CancelPass cancels, disposes and clears it.
    /// </summary>
    private CancellationTokenSource? _passCts;

    /// <summary>
    /// The protected improver fields hold the published results; they stay null until a pass
    /// publishes them and are reset to null when a failing current pass has nothing published.
    /// </summary>
    protected State _state;
    protected Zalsabex.Broker.Music.Playlist _playlist;
    protected int _notificationBadgeCount;
    protected PlaylistImprover? _matchUnavailable;
    protected PlaylistImprover? _upgradeQuality;
    protected PlaylistImprover? _removeDuplicates;
    protected PlaylistImprover? _matchToLibrary;
    /// <summary>
    /// Defaults to CreateImprover; RefreshImprovers calls it once per improver kind on every pass,
    /// so replacing it changes which instances each pass uses.
    /// </summary>
    internal Func<Zalsabex.Broker.Api.PlaylistImproverType,
        PlaylistImprover> ImproverFactory;

    public PlaylistImproverHelper(State state,
        Zalsabex.Broker.Api.Playlist playlist)
    {
        // SAFETY: can only be created from actual playlist
        _playlist = (Zalsabex.Broker.Music.Playlist)playlist;
        // Debug output is tied to the improverdebug flag and the bit gate, and every line carries
        // the playlist id and name as prefixes.
        Log = new(debugflag: "improverdebug",
            prefixes: [
                "music/improver_helper",
                $"id={_playlist.PlaylistId}",
                $"name={_playlist.Name}",
            ],
            gate: Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.improver_debug"));

        _state = state;
        ImproverFactory = CreateImprover;

		// Removed again in Dispose; until then the library API holds a reference to this helper
		// through the handler.
		_state.Music.Library.LibraryApi
            .StreamingPreferenceChanged += ev_OnStreamingPreferenceChanged;
		// Refresh only posts, so the first pass starts once the queued work runs, not inside the
		// constructor.
		Refresh(reason: $"new improver helper for playlist id={_playlist.PlaylistId} name={_playlist?.Name}");
	}

	/// <summary>
	/// Builds a fresh improver of the requested kind over the same state and playlist; a value
	/// outside the four kinds throws ArgumentOutOfRangeException.
	/// </summary>
	private PlaylistImprover CreateImprover(Zalsabex.Broker.Api.PlaylistImproverType type)
	{
		PlaylistImprover improver;
		switch (type)
		{
            case Zalsabex.Broker.Api.PlaylistImproverType.MatchUnavailable:
                improver = new MatchUnavailableImprover(_state, _playlist);
                break;
            case Zalsabex.Broker.Api.PlaylistImproverType.MatchToLibrary:
                improver = new MatchToLibraryImprover(_state, _playlist);
                break;
            case Zalsabex.Broker.Api.PlaylistImproverType.RemoveDuplicates:
                improver = new RemoveDuplicatesImprover(_state, _playlist);
                break;
            case Zalsabex.Broker.Api.PlaylistImproverType.UpgradeQuality:
                improver = new UpgradeQualityImprover(_state, _playlist);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, message: null);
			}

		return improver;
	}

	/// <summary>
	/// Goes straight to InvalidateResults, which does its own Post.
	/// </summary>
	private void ev_OnStreamingPreferenceChanged(Zalsabex.Metadata.StreamingServicePreference pref)
	{
		// NOTE: Do not post!
		InvalidateResults($"streaming preferences changed -> {pref}");
	}

	/// <summary>
	/// Marks each published improver seen, skipping null ones, and then zeroes the badge.
	/// </summary>
	public void MarkAllImprovementsSeen()
	{
        // SAFETY: see the note on interface method
		Post(() => {
			_matchUnavailable?.MarkAsSeen();
			_upgradeQuality?.MarkAsSeen();
			_removeDuplicates?.MarkAsSeen();
			_matchToLibrary?.MarkAsSeen();
			// UpdateNotificationBadgeCount posts again, so the zero is written and Changed fired
			// in a later queued callback.
			UpdateNotificationBadgeCount(0);
		});
	}

	private void UpdateNotificationBadgeCount(int count)
	{
        Post(() => {
            WriteBarrier();
            _notificationBadgeCount = count;
            OnChanged();
        });
	}

	/// <summary>
	/// Runs inside a posted callback and checks _disposed first, so repeated calls do the work
	/// once.
	/// </summary>
	public void Dispose()
	{
		Post(() => {
			if (_disposed) return;
            WriteBarrier();
            // Set before anything else so queued RefreshImprovers and InvalidateResults callbacks
            // stop at their _disposed checks.
            _disposed = true;
			_passState = _passState.Dispose().State;
			CancelPass();
            GC.SuppressFinalize(this);
            _state.Music.Library.LibraryApi
                .StreamingPreferenceChanged -= ev_OnStreamingPreferenceChanged;
        });
	}

	/// <summary>
	/// Builds a new helper on every call; nothing is cached.
	/// </summary>
	public static PlaylistImproverHelper GetPlaylistImproverHelper(State state, Zalsabex.Broker.Api.Playlist playlist)
		=> new(state, playlist);

    /// <summary>
    /// Refresh, SyncWithItems and Revalidate differ only in which pass-state transition (Restart,
    /// Sync or Revalidate) they ask for, each with the current results key.
    /// </summary>
    public void Refresh(string reason)
    {
        Post(() =>
                StartPass(reason, _passState.Restart(CurrentResultsKey())));
    }

    internal void SyncWithItems(string reason)
    {
        Post(() =>
                StartPass(reason, _passState.Sync(CurrentResultsKey())));
    }

    internal void Revalidate(string reason)
    {
        Post(() =>
                StartPass(reason, _passState.Revalidate(CurrentResultsKey())));
    }

    /// <summary>
    /// Results are tied to this key: the items version, both collection sets and the content
    /// preferences string; StartPass compares it with the published key to set keepCurrent.
    /// </summary>
    private PlaylistImproverResultsKey CurrentResultsKey()
    {
        return new(
            ItemsVersion: _playlist.ItemsVersion,
            StreamingCollections:
                CollectionSetKey(_state.Metadata.StreamingContext.Collections),
            GenericCollections:
                CollectionSetKey(_state.Metadata.GenericContext.Collections),
            ContentPreferences:
                _state.Music.Library.LibraryApi.ContentPreferencesString);
    }

    /// <summary>
    /// Builds an order-independent key: distinct names, sorted ordinally, each prefixed by its
    /// length and a colon. For example {"b","a","b"} gives "1:a1:b", and the length prefix keeps
    /// ["ab"] ("2:ab") apart from ["a","b"] ("1:a1:b").
    /// </summary>
    private static string CollectionSetKey(IEnumerable<string> collections)
    {
        var key = new System.Text.StringBuilder();
        foreach (var collection in collections.Distinct(StringComparer.Ordinal)
                                              .OrderBy(static x => x, StringComparer.Ordinal))
        {
            key.Append(collection.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            key.Append(':');
            key.Append(collection);
        }

        return key.ToString();
    }

    private void InvalidateResults(string reason)
    {
        Post(() =>
        {
            if (_disposed) return;

            WriteBarrier();
            // The Invalidate decision may ask to cancel the running pass; in that case the pass is
            // stopped and listeners are told at once.
            var decision = _passState.Invalidate();
            _passState = decision.State;
            if (decision.Action is PlaylistImproverPassAction.Cancel)
            {
                CancelPass();
                OnChanged();
            }

            // A new pass is started only while the playlist's improver is active; otherwise the
            // invalidated state simply waits for the next request.
            if (_playlist.IsImproverActive)
                StartPass(reason, _passState.Restart(CurrentResultsKey()));
        });
    }

    private void StartPass(string reason,
        PlaylistImproverPassDecision decision)
    {
        // A Reuse decision keeps the published results and only writes a perf line; any action
        // other than StartPass does nothing.
        if (decision.Action is PlaylistImproverPassAction.Reuse)
        {
            WriteReusePerfLine(revalidationStarted: false);
            return;
        }

        if (decision.Action is not PlaylistImproverPassAction.StartPass)
            return;

        // When the decision's results version equals the current items version, a reuse line
        // marked as revalidation is written before the pass starts.
        if (decision.State.ResultsVersion == _playlist.ItemsVersion)
            WriteReusePerfLine(revalidationStarted: true);

        if (reason is not null)
            Log.WriteInfo($"Refreshing playlist improvers: {reason}");

		WriteBarrier();
        // Compared before _passState is overwritten: true when the published key already equals
        // the pending key, which ChoosePublished is told about for every improver.
        var keepCurrent = _passState.PublishedKey == decision.State.PendingKey;
        _passState = decision.State;
        // The old pass is cancelled before the new token is made, so the old pass sees
        // cancellation at its next check instead of publishing.
        CancelPass();
        _passCts = new CancellationTokenSource();
        OnChanged();
        // The value of PendingKey is taken without a check, so a StartPass decision must carry a
        // pending key.
        RefreshImprovers(reason, _passState.Sequence,
            _passState.PendingKey!.Value, keepCurrent, _passCts.Token);
    }

    private void WriteReusePerfLine(bool revalidationStarted)
    {
        PlaylistImproverPassStats.WriteReused(
            _playlist.PlaylistId.ToString(),
            _playlist.ItemsVersion,
            revalidationStarted);
    }

    private void CancelPass()
    {
        // Cancel comes before Dispose, and clearing the field makes a second call a no-op.
        _passCts?.Cancel();
        _passCts?.Dispose();
        _passCts = null;
    }

    /// <summary>
    /// Computes all four improvers for one pass and publishes them only if the pass is still
    /// current and not cancelled.
    /// </summary>
    private void RefreshImprovers(string reason,
        int sequence, PlaylistImproverResultsKey resultsKey, bool keepCurrent,
        CancellationToken ctok)
    {
        Post(async () =>
        {
			// Yielding first lets the posting callback return before any pass work begins.
			await System.Threading.Tasks.Task.Yield();
			if (_disposed) return;
			
			// NOTE: don't post back from this, causes deadlock via EnqueueReadyThread?
			bool stopBecauseCanceled = false;
			try {

            if (ctok.IsCancellationRequested)
            {
                stopBecauseCanceled = true;
                return;
            }

            // Collects timing for this pass; it is paused while waiting on the improvers and
            // disposed in the inner finally on every path.
            var passStats = new PlaylistImproverPassStats(_playlist, sequence, reason);

            try {
            // Debug-only work: counts playable items and logs item details, both scanned in chunks
            // that honour the token.
            if (Log.IsDebugEnabled)
            {
                var items = _playlist.Items;
                var playableCount = 0;
                await passStats.ForEachChunkAsync(items.Count, i =>
                {
                    if (items[i]?.Track?.IsPlayable ?? false)
                        playableCount++;
                }, ctok, phase: "pass debug playable count");
                Log.WriteDebug($"Original items for playlist={_playlist.Name}) count={items.Count} playable count={playableCount}");

                var rows = new List<string>(DebugBatchSize);
                await passStats.ForEachChunkAsync(items.Count, i =>
                {
                    var item = items[i];
                    if (item?.Track == null) return;
                    rows.Add(
                        $"[pli={item.PlaylistItemId}] [title={item.Track.Title}] [isvalid={item.IsValid}] [format={item.Track.Format}] [quality={item.Track.GetQuality()}] [quality (ignorecontentsource)={item.Track.GetQuality(true)}]");
                    // Rows are flushed whenever DebugBatchSize is reached: with 600 rows that is
                    // two writes of 256 inside the loop and one of 88 after it.
                    if (rows.Count == rows.Capacity)
                    {
                        Log.WriteDebug("\n" + string.Join("\n   ", rows));
                        rows.Clear();
                    }
                }, ctok, phase: "pass debug item details");

                if (rows.Count > 0)
                    Log.WriteDebug("\n" + string.Join("\n   ", rows));
            }
            passStats.Resume();

            // Checked again after the debug scans so a superseded pass does not start the
            // improvers.
            if (ctok.IsCancellationRequested)
            {
                passStats.Supersede();
                stopBecauseCanceled = true;
                return;
            }

            var unavailable = new ImproverSlot();
            var matchToLibrary = new ImproverSlot();
            var removeDuplicates = new ImproverSlot();
            var upgradeQuality = new ImproverSlot();

            // Each local function creates its improver through the factory, records it in its slot
            // and turns the callback into a task with a TaskCompletionSource; TrySetResult keeps a
            // repeated callback from throwing, and Succeeded is stored separately from the
            // converted result.
            async Task<Base.Result> GetUnavailable()
            {
                var improver = ImproverFactory(Zalsabex.Broker.Api.PlaylistImproverType.MatchUnavailable);
                unavailable.Instance = improver;
                var tcs = new TaskCompletionSource<Base.Result>();
                Log.WriteInfo("Getting Match Unavailable Improver");
                improver.CalculateImprovements((status, items) =>
                {
                    unavailable.Succeeded = status == Base.Status.Success;
                    if (items != null && improver.ImproveCount == 0)
                        Log.WriteInfo("No unavailable tracks were matched");
                    tcs.TrySetResult((Base.Result)status);
                }, passStats, ctok);
                return await tcs.Task;
            }

            async Task<Base.Result> GetMatchToLibrary()
            {
                var improver = ImproverFactory(Zalsabex.Broker.Api.PlaylistImproverType.MatchToLibrary);
                matchToLibrary.Instance = improver;
                var tcs = new TaskCompletionSource<Base.Result>();
                Log.WriteInfo("Getting Match To Library Improver");
                improver.CalculateImprovements((status, items) =>
                {
                    matchToLibrary.Succeeded = status == Base.Status.Success;
                    if (items != null && improver.ImproveCount == 0)
                        Log.WriteInfo("No tracks matched to library");
                    tcs.TrySetResult((Base.Result)status);
                }, passStats, ctok);
                return await tcs.Task;
            }

            async Task<Base.Result> GetRemoveDuplicates()
            {
                var improver = ImproverFactory(Zalsabex.Broker.Api.PlaylistImproverType.RemoveDuplicates);
                removeDuplicates.Instance = improver;
                var tcs = new TaskCompletionSource<Base.Result>();
                Log.WriteInfo("Getting Remove Duplicates Improver");
                improver.CalculateImprovements((status, items) =>
                {
                    removeDuplicates.Succeeded = status == Base.Status.Success;
                    // The duplicates check uses the returned items count, while the other three
                    // use ImproveCount.
                    if (items != null && items.Count == 0)
                        Log.WriteInfo("No duplicate tracks found");
                    tcs.TrySetResult((Base.Result)status);
                }, passStats, ctok);
                return await tcs.Task;
            }

            async Task<Base.Result> GetUpgradeQuality()
            {
                var improver = ImproverFactory(Zalsabex.Broker.Api.PlaylistImproverType.UpgradeQuality);
                upgradeQuality.Instance = improver;
                var tcs = new TaskCompletionSource<Base.Result>();
                Log.WriteInfo("Getting Upgrade Quality Improver");
                improver.CalculateImprovements((status, items) =>
                {
                    upgradeQuality.Succeeded = status == Base.Status.Success;
                    if (items != null && improver.ImproveCount == 0)
                        Log.WriteInfo("No upgraded quality tracks found");
                    tcs.TrySetResult((Base.Result)status);
                }, passStats, ctok);
                return await tcs.Task;
            }

            // The collection initializer starts all four calculations at once; they run
            // concurrently and WhenAll waits for every one.
            var tasks = new System.Collections.Generic.List<Task<Base.Result>>
            {
                GetUnavailable(),
                GetMatchToLibrary(),
                GetRemoveDuplicates(),
                GetUpgradeQuality(),
            };
            passStats.Pause();
            var results = await Task.WhenAll(tasks);
            passStats.Resume();

            // True only if every improver result is a success; Complete records it for the pass.
            var succeeded = results.All(static x => x.IsSuccess);
            // The other improvers count as having something to show when ImproveCount is above
            // zero, duplicates when CalculatedItemsCount is above zero.
            bool HasImproveItems(PlaylistImprover i) => i.ImproveCount > 0;
            var nextUnavailable = PlaylistImproverPassState.ChoosePublished(
                _matchUnavailable, unavailable.Instance,
                unavailable.Succeeded, keepCurrent, HasImproveItems);
            var nextMatchToLibrary = PlaylistImproverPassState.ChoosePublished(
                _matchToLibrary, matchToLibrary.Instance,
                matchToLibrary.Succeeded, keepCurrent, HasImproveItems);
            var nextRemoveDuplicates = PlaylistImproverPassState.ChoosePublished(
                _removeDuplicates, removeDuplicates.Instance,
                removeDuplicates.Succeeded, keepCurrent,
                static i => i.CalculatedItemsCount > 0);
            var nextUpgradeQuality = PlaylistImproverPassState.ChoosePublished(
                _upgradeQuality, upgradeQuality.Instance,
                upgradeQuality.Succeeded, keepCurrent, HasImproveItems);

            // Improvers for which ChoosePublished returned null are dropped here.
            var improvements = new[] {
                nextUnavailable,
                nextMatchToLibrary,
                nextRemoveDuplicates,
                nextUpgradeQuality
            }.Where(static x => x is not null).ToList();
            var improved_ids = new List<long>();
            foreach (var improver in improvements)
            {
                if (improver is null) continue;

                // NOTE: slower but we have to consider any possibility
                var items = improver.ImprovedItems;
                var duplicates = improver is RemoveDuplicatesImprover;
                var found = await passStats.ForEachChunkAsync(items.Count, i =>
                {
                    var item = items[i];
                    // A duplicates entry counts as improved when its NewItem is null, any other
                    // improver's entry when it has a NewItem.
                    if ((duplicates && item.NewItem is null) || (!duplicates && item.NewItem is not null))
                        improved_ids.Add(item.PlaylistItemId);
                }, ctok, phase: "pass notification item scan");

                // A false result from the chunked scan is handled as a superseded pass.
                if (!found)
                {
                    passStats.Supersede();
                    stopBecauseCanceled = true;
                    return;
                }
            }

            // A newer pass has begun since this one started, so its results are discarded.
            if (!_passState.IsCurrent(sequence))
            {
                passStats.Supersede();
                stopBecauseCanceled = true;
                return;
            }

            // The earlier badge count is kept to detect the change from zero for analytics.
            int originalCount = _notificationBadgeCount;
            var unseenIds = new HashSet<long>();
            var count = 0;
            // Counts each id once and only when not already seen: ids [5, 7, 5] with 7 seen give a
            // count of 1.
            var candidateCount = await passStats.ForEachChunkAsync(improved_ids.Count, i =>
            {
                var id = improved_ids[i];
                if (unseenIds.Add(id) && !_playlist.SeenImprovementIds.Contains(id))
                    count++;
            }, ctok, phase: "pass notification count");

            if (ctok.IsCancellationRequested)
            {
                passStats.Supersede();
                stopBecauseCanceled = true;
                return;
            }

            // All published fields are written together in one step after the barrier, so readers
            // get one pass's results.
            WriteBarrier();
            _notificationBadgeCount = count;
            _matchUnavailable = nextUnavailable;
            _matchToLibrary = nextMatchToLibrary;
            _removeDuplicates = nextRemoveDuplicates;
            _upgradeQuality = nextUpgradeQuality;

            passStats.Complete();
            // After Complete the flag is set so the outer finally does not treat this pass as
            // failed.
            _passState = _passState.Complete(sequence, resultsKey,
                succeeded).State;
            stopBecauseCanceled = true;

            OnChanged();

            if (LibraryUtils.PlaylistTypeToAnalytics(_playlist.Type) is { } playlistTypeAnalytics)
            {
                // Reported only when the badge goes from zero to non-zero: 0 to 3 reports, 2 to 5
                // does not.
                if (originalCount is 0 && _notificationBadgeCount is not 0)
                {
                    var improvementsArray = new Base.JList();
                    foreach (var improver in improvements)
                    {
                        // One entry per published improver with its type and improve count.
                        var improvementDict = new Base.JDictionary
                        {
                            { "type", improver!.ImproverType.ToString() },
                            { "item_count", improver!.ImproveCount },
                        };

                        improvementsArray.Add(improvementDict);
                    }

                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                    {
                        Type = "core.library.playlist_improver.prompted",
                        Properties =
                        {
                            { "playlist_id", this._playlist.PlaylistId },
                            { "playlist_name", _playlist.Name },
                            { "playlist_type", playlistTypeAnalytics },
                            {
                                "playlist_improvements_prompted_count", improvementsArray.ToOneLine()
                            },
                        },
                    });
                }
            }
            }
			finally {
                passStats.Dispose();
            }
			}
			finally {
				// Reached with the flag false only when an exception left the pass; Threw updates
				// the pass state, and if this pass was current with nothing published, all results
				// and the badge are cleared so nothing half-built is shown.
				if (!stopBecauseCanceled && !_disposed)
				{
					WriteBarrier();
					var isCurrent = _passState.IsCurrent(sequence);
					_passState = _passState.Threw(sequence).State;
					if (isCurrent && !_passState.PublishedKey.HasValue)
					{
						_matchUnavailable = _matchToLibrary = _removeDuplicates = _upgradeQuality = null;
						_notificationBadgeCount = 0;
					}
					OnChanged();
				}
			}
        });
    }



    /// <summary>
    /// Fires the shared Changed event with this helper as the argument.
    /// </summary>
    protected void OnChanged()
    {
        FireEvent(ChangedEvent, eh
            => eh.Invoke(this));
    }
}
