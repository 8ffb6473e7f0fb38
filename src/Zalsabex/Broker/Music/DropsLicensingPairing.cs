using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music
{
    // One licensing report: a Start once the slot's provider resolves, and an
    // End that pairs with its own resolved Start.
    public readonly record struct DropsLicensingReport(
        DropsLicensingReportKind Kind,
        DropsLicensingPairing.Slot Slot,
        DropsLicensingProvider Provider,
        string TrackId,
        long Seconds);

    public sealed class DropsLicensingPairing
    {
        /// <summary>
        /// Open slots are weakly keyed by owner, so an owner's unfinished pairs vanish with it
        /// instead of leaking.
        /// </summary>
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, List<Slot>> _open = new();

        // Two drops in quick succession each pair from their own Start; ends
        // match by drop id, never by position.
        public const int MaxOpenPerOwner = 8;

        public Slot Start(object owner, string zalsabexTrackId)
        {
            var open = _open.GetOrCreateValue(owner);
            // A new Start for the same track replaces its unended predecessor, whose later End
            // would otherwise pair with the wrong play.
            open.RemoveAll(s => !s.IsEnded && string.Equals(s.ZalsabexTrackId, zalsabexTrackId, StringComparison.Ordinal));
            var slot = new Slot(owner, zalsabexTrackId);
            open.Add(slot);
            // Over eight open slots, the oldest is dropped, and its pending reports are lost.
            if (open.Count > MaxOpenPerOwner) open.RemoveAt(0);
            return slot;
        }

        private static readonly IReadOnlyList<DropsLicensingReport> None = Array.Empty<DropsLicensingReport>();

        public IReadOnlyList<DropsLicensingReport> Resolved(Slot slot, DropsLicensingProvider provider, string trackId)
        {
            if (slot == null || slot.IsResolved || slot.IsDeclined) return None;
            // A slot already evicted or replaced produces nothing, even if its resolution arrives
            // late.
            if (!_open.TryGetValue(slot.Owner, out var open) || !open.Contains(slot)) return None;
            if (provider == DropsLicensingProvider.None)
            {
                // A failed Start: this Start reports as nothing, and neither
                // does its End.
                if (slot.IsEnded) open.Remove(slot);
                else slot.IsDeclined = true;
                return None;
            }

            slot.IsResolved = true;
            slot.Provider = provider;
            slot.TrackId = trackId;
            var start = new DropsLicensingReport(DropsLicensingReportKind.Start, slot, provider, trackId, 0);

            if (!slot.IsEnded) return new[] { start };

            // The End arrived while this slot was still resolving: report the
            // Start and the held End in order and close the slot.
            open.Remove(slot);
            return new[] { start, new DropsLicensingReport(DropsLicensingReportKind.End, slot, provider, trackId, slot.Seconds) };
        }

        // An End with no open Start is ignored, not an error. Accepted
        // includes an End held behind an unresolved Start: it is reported when
        // that Start resolves (a later failure reports nothing).
        public DropsLicensingEndResult End(object owner, string zalsabexTrackId, long seconds, out IReadOnlyList<DropsLicensingReport> reports)
        {
            reports = None;
            if (!_open.TryGetValue(owner, out var open)) return DropsLicensingEndResult.NoStart;
            // The first unended slot for the track id is matched, not the newest or the last
            // position.
            var slot = open.Find(s => !s.IsEnded && string.Equals(s.ZalsabexTrackId, zalsabexTrackId, StringComparison.Ordinal));
            if (slot == null) return DropsLicensingEndResult.NoStart;
            if (slot.IsDeclined)
            {
                open.Remove(slot);
                return DropsLicensingEndResult.Declined;
            }
            if (!slot.IsResolved)
            {
                // The End is held with its seconds and reported only when Resolved later succeeds.
                slot.IsEnded = true;
                slot.Seconds = seconds;
                return DropsLicensingEndResult.Accepted;
            }
            open.Remove(slot);
            reports = new[] { new DropsLicensingReport(DropsLicensingReportKind.End, slot, slot.Provider, slot.TrackId, seconds) };
            return DropsLicensingEndResult.Accepted;
        }

        public int OpenCount(object owner) => _open.TryGetValue(owner, out var open) ? open.Count : 0;

        public sealed class Slot
        {
            internal readonly object Owner;
            internal readonly string ZalsabexTrackId;
            internal DropsLicensingProvider Provider;
            internal string TrackId;
            internal bool IsResolved;
            internal bool IsEnded;
            internal bool IsDeclined;
            internal long Seconds;

            internal Slot(object owner, string roontrackid)
            {
                Owner = owner;
                ZalsabexTrackId = roontrackid;
            }
        }
    }
}
