using Zalsabex.LocalAudio;

namespace Zalsabex.Client.Models;

/// <summary>
/// The audition wall's phase machine, as a value. Every transition takes where the
/// machine stands and what just happened, and returns where it stands now together
/// with the things the host must now do. No transition touches a player or the wall,
/// so every one of them is unit-testable without ever building a client.
/// </summary>
/// <remarks>
/// The generation changes with every load, so a delayed Loaded, Failed or FirstAudio
/// carries the generation it was raised under and a stale one is ignored rather than
/// acted on.
///
/// A playing drop whose card is no longer in the fresh list is kept at its place in
/// the queue (<see cref="Orphaned"/>) rather than stolen or abandoned. The queue is
/// rebuilt from the list as it stands and the position is relocated to the entry that
/// is now there. Closing an orphaned list drops the held entry from the count.
///
/// While system output is silent a playing drop is held; when output returns it
/// resumes if it is shown and is otherwise handed back paused.
/// </remarks>
public readonly record struct DropsPlaybackState(
    DropsPlaybackPhase Phase,
    int Index,
    int Count,
    int Generation,
    long PlayedMs,
    bool StartReported,
    bool Orphaned = false,
    LocalAudioSuspension? Suspension = null,
    bool Silent = false,
    bool StartsPaused = false)
{
    /// <summary>
    /// Index -1 means no drop is selected.
    /// </summary>
    public static DropsPlaybackState Closed(int count) =>
        new(DropsPlaybackPhase.Idle, -1, count, 0, 0, false);

    public bool HeldForSilence =>
        Phase == DropsPlaybackPhase.Suspended && Suspension?.Reason == LocalAudioSuspensionReason.SilentOutput;

    public bool CanPrevious => Index > 0;

    public bool CanNext => Index >= 0 && Index < Count - 1;

    /// <summary>
    /// The Previous/Next offer. A held drop that is alone in its list still offers
    /// both; either then closes the player rather than restarting the audition.
    /// </summary>
    public bool OffersPrevious => CanPrevious || Alone;

    public bool OffersNext => CanNext || Alone;

    public (DropsPlaybackState State, DropsPlaybackEffect First, DropsPlaybackEffect Second) Open(int index)
    {
        // Out-of-range indices, including any on an empty list, change nothing.
        if (index < 0 || index >= Count) return (this, DropsPlaybackEffect.None, DropsPlaybackEffect.None);

        // The report for the outgoing drop is taken before the state moves, so it carries the old
        // index, generation and played time.
        DropsPlaybackEffect end = EndedReport();
        DropsPlaybackState next = this with
        {
            Phase = DropsPlaybackPhase.Loading,
            Index = index,
            Generation = Generation + 1,
            PlayedMs = 0,
            StartReported = false,
            Suspension = null,
            StartsPaused = false,
        };
        // Leaving an orphaned entry removes it from the list, so indices past it shift down by
        // one. E.g. orphan at 2, opening 5 lands on 4 and Count drops by one.
        if (Orphaned && index != Index)
            next = next with { Index = index > Index ? index - 1 : index, Count = Count - 1, Orphaned = false };

        return (next, end, new(DropsPlaybackEffectKind.Load, next.Index, next.Generation, 0));
    }

    /// <summary>
    /// True when this transition starts a new audition (a phase change or a new generation) while
    /// the main player is playing here, so the host should pause it.
    /// </summary>
    public static bool PausesZalsabexHere(DropsPlaybackState before, DropsPlaybackState after, bool zalsabexPlayingHere) =>
        zalsabexPlayingHere
        && after.Phase is DropsPlaybackPhase.Loading or DropsPlaybackPhase.Playing
        && (before.Phase is not (DropsPlaybackPhase.Loading or DropsPlaybackPhase.Playing)
            || before.Generation != after.Generation);

    /// <summary>
    /// A load in flight cannot be paused yet, so the reason is recorded and Loaded turns it into
    /// Paused.
    /// </summary>
    public DropsPlaybackState ZalsabexStartedHere() => Phase switch
    {
        DropsPlaybackPhase.Playing or DropsPlaybackPhase.Suspended =>
            this with { Phase = DropsPlaybackPhase.Paused, Suspension = null },
        DropsPlaybackPhase.Loading => this with
        {
            Suspension = new(LocalAudioSuspensionReason.ZalsabexPlaybackBegan, false),
        },
        _ => this,
    };

    public static bool ZalsabexStarted(bool wasPlayingHere, bool playingHere) =>
        playingHere && !wasPlayingHere;

    public (DropsPlaybackState State, DropsPlaybackEffect First, DropsPlaybackEffect Second) Next()
    {
        // With no neighbour, a lone held drop closes the player; otherwise the call does nothing.
        if (!CanNext) return Alone ? Stop() : (this, DropsPlaybackEffect.None, DropsPlaybackEffect.None);
        return Open(Index + 1);
    }

    public (DropsPlaybackState State, DropsPlaybackEffect First, DropsPlaybackEffect Second) Previous()
    {
        if (!CanPrevious) return Alone ? Stop() : (this, DropsPlaybackEffect.None, DropsPlaybackEffect.None);
        return Open(Index - 1);
    }

    /// <summary>A held drop with nothing after it to go to and nothing before it to come back to.</summary>
    private bool Alone => Orphaned && Count == 1;

    /// <summary>
    /// The index of the held entry the list loses on moving to <paramref name="next"/>,
    /// or -1 when it loses none.
    /// </summary>
    public int Leaving(DropsPlaybackState next) => Orphaned && !next.Orphaned ? Index : -1;

    /// <summary>
    /// Rebuilds the deck from a fresh list and relocates the position. Null cards in the fresh list
    /// are dropped; a held card found by id takes its new place, otherwise it is reinserted at its
    /// old index, clamped to the end. E.g. Index 4 with 3 fresh cards inserts at 3, giving Count 4
    /// and Orphaned.
    /// </summary>
    public (DropsPlaybackState State, List<T> Deck) Repopulated<T>(IReadOnlyList<T> deck, IReadOnlyList<T> fresh, Func<T, string> id) where T : class
    {
        List<T> visible = new(fresh.Count + 1);
        foreach (T card in fresh)
            if (card is not null) visible.Add(card);

        // With no valid position there is nothing to hold, so the fresh list is taken as is.
        if (Index < 0 || Index >= deck.Count)
            return (this with { Index = -1, Count = visible.Count, Orphaned = false }, visible);

        T held = deck[Index];
        string key = id(held);
        // A null id never matches, so such a card is always kept as an orphan.
        int place = key is null ? -1 : visible.FindIndex(f => id(f) == key);
        if (place >= 0)
            return (this with { Index = place, Count = visible.Count, Orphaned = false }, visible);

        place = Math.Min(Index, visible.Count);
        visible.Insert(place, held);
        return (this with { Index = place, Count = visible.Count, Orphaned = true }, visible);
    }

    public DropsPlaybackState Loaded(int generation)
    {
        if (generation != Generation || Phase != DropsPlaybackPhase.Loading)
            return this;
        // A pause asked for while loading, or the main player starting meanwhile, lands the load
        // paused instead of playing.
        if (StartsPaused || Suspension is { Reason: LocalAudioSuspensionReason.ZalsabexPlaybackBegan })
            return this with { Phase = DropsPlaybackPhase.Paused, Suspension = null, StartsPaused = false };
        return Playing();
    }

    public (DropsPlaybackState State, DropsPlaybackEffect Effect) FirstAudio(int generation)
    {
        bool ready = Phase is DropsPlaybackPhase.Playing or DropsPlaybackPhase.Paused or DropsPlaybackPhase.Suspended;
        // The start is reported at most once per generation, and only after loading.
        if (generation != Generation || !ready || StartReported)
            return (this, DropsPlaybackEffect.None);

        DropsPlaybackState next = this with { StartReported = true };
        return (next, new(DropsPlaybackEffectKind.ReportStarted, Index, Generation, 0));
    }

    public (DropsPlaybackState State, DropsPlaybackEffect Effect) Failed(int generation)
    {
        bool active = Phase is DropsPlaybackPhase.Loading or DropsPlaybackPhase.Playing or DropsPlaybackPhase.Paused or DropsPlaybackPhase.Suspended;
        if (generation != Generation || !active)
            return (this, DropsPlaybackEffect.None);

        DropsPlaybackState next = this with { Phase = DropsPlaybackPhase.Failed, StartReported = false, Suspension = null };
        return (next, EndedReport());
    }

    public DropsPlaybackState Pause() => Phase switch
    {
        DropsPlaybackPhase.Playing or DropsPlaybackPhase.Suspended =>
            this with { Phase = DropsPlaybackPhase.Paused, Suspension = null },
        DropsPlaybackPhase.Loading => this with { StartsPaused = true },
        _ => this,
    };

    public DropsPlaybackState Resume() => Phase switch
    {
        DropsPlaybackPhase.Paused or DropsPlaybackPhase.Suspended => Playing(),
        DropsPlaybackPhase.Loading => this with { StartsPaused = false, Suspension = null },
        _ => this,
    };

    /// <summary>
    /// Every path into playing goes through here, so a drop never starts audibly while output is
    /// silent; it is held instead.
    /// </summary>
    private DropsPlaybackState Playing() => Silent
        ? this with { Phase = DropsPlaybackPhase.Suspended, Suspension = SilentHold }
        : this with { Phase = DropsPlaybackPhase.Playing, Suspension = null };

    // The silence reason outranks whatever happens to be active.
    private static readonly LocalAudioSuspension SilentHold =
        new(LocalAudioSuspensionReason.SilentOutput, true);

    public DropsPlaybackState Suspend(LocalAudioSuspension suspension)
    {
        // The main player starting is handled regardless of the current phase.
        if (suspension.Reason == LocalAudioSuspensionReason.ZalsabexPlaybackBegan)
            return ZalsabexStartedHere();
        if (Phase is not (DropsPlaybackPhase.Playing or DropsPlaybackPhase.Suspended))
            return this;
        // Any reason but a requested output change pauses outright instead of holding.
        if (suspension.Reason != LocalAudioSuspensionReason.OutputRequested)
            return this with { Phase = DropsPlaybackPhase.Paused, Suspension = null };

        // Auto-resume survives only if this suspension allows it and the drop was actually
        // playing, or an earlier suspension already allowed it. A paused-then-suspended drop never
        // springs back on its own.
        bool autoResume = suspension.AutoResume && (Phase == DropsPlaybackPhase.Playing || Suspension?.AutoResume == true);
        return this with
        {
            Phase = DropsPlaybackPhase.Suspended,
            Suspension = suspension with { AutoResume = autoResume },
        };
    }

    public (DropsPlaybackState State, DropsPlaybackEffect Effect) SuspensionEnded(bool shouldResume, bool shown)
    {
        // A silence hold ends only through SystemOutput, never through a suspension ending.
        if (Phase != DropsPlaybackPhase.Suspended || HeldForSilence)
            return (this, DropsPlaybackEffect.None);
        return HandBack(shouldResume && shown && Suspension?.AutoResume == true);
    }

    public (DropsPlaybackState State, DropsPlaybackEffect Effect) SystemOutput(SystemOutputStatus status, bool shown)
    {
        bool silent = status == SystemOutputStatus.Silent;
        if (silent == Silent)
            return (this, DropsPlaybackEffect.None);

        DropsPlaybackState next = this with { Silent = silent };
        if (silent)
        {
            // Only a playing drop is held; loading drops are caught later through Playing().
            var held = Phase == DropsPlaybackPhase.Playing
                ? next with { Phase = DropsPlaybackPhase.Suspended, Suspension = SilentHold }
                : next;
            return (held, DropsPlaybackEffect.None);
        }
        // Only a drop held for silence is handed back; a paused or other-suspended drop keeps its
        // state.
        return HeldForSilence ? next.HandBack(shown) : (next, DropsPlaybackEffect.None);
    }

    /// <summary>Hand a held drop back: resume when asked to, paused otherwise.</summary>
    private (DropsPlaybackState State, DropsPlaybackEffect Effect) HandBack(bool resume)
    {
        if (!resume)
        {
            DropsPlaybackState paused = this with { Phase = DropsPlaybackPhase.Paused, Suspension = null };
            return (paused, DropsPlaybackEffect.None);
        }

        DropsPlaybackState playing = Playing();
        // Resuming into a silence hold needs no output effect; output resumes when silence ends.
        return (playing, playing.Phase == DropsPlaybackPhase.Playing
            ? new(DropsPlaybackEffectKind.ResumeOutput, -1, 0, 0)
            : DropsPlaybackEffect.None);
    }

    /// <summary>
    /// Time counts while paused or suspended too; zero and negative amounts are ignored.
    /// </summary>
    public DropsPlaybackState Heard(long ms) =>
        Phase is DropsPlaybackPhase.Playing or DropsPlaybackPhase.Paused or DropsPlaybackPhase.Suspended && ms > 0
            ? this with { PlayedMs = PlayedMs + ms }
            : this;

    public (DropsPlaybackState State, DropsPlaybackEffect First, DropsPlaybackEffect Second) Stop()
    {
        if (Phase == DropsPlaybackPhase.Idle) return (this, DropsPlaybackEffect.None, DropsPlaybackEffect.None);

        DropsPlaybackEffect end = EndedReport();
        // A held orphan leaves the count on close, and the generation still advances so late
        // callbacks from the closed load are ignored. Silence is carried over because it describes
        // the output, not the drop.
        return (Closed(Orphaned ? Count - 1 : Count) with { Generation = Generation + 1, Silent = Silent }, end, new(DropsPlaybackEffectKind.StopOutput, -1, 0, 0));
    }

    /// <summary>
    /// No end is reported for a drop whose start was never reported.
    /// </summary>
    private DropsPlaybackEffect EndedReport() => !StartReported
        ? DropsPlaybackEffect.None
        : new(DropsPlaybackEffectKind.ReportEnded, Index, Generation, PlayedMs);
}
