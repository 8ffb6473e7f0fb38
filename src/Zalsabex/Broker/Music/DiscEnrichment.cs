using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Base;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using System;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin.Msg.Metadata;
using AlbumRelationship = Zalsabex.ServiceProxies.MetadataService2.AlbumRelationship;
using Track = Eldelin.Msg.Metadata.Track;
using Zalsabex;
using Album = Zalsabex.ServiceProxies.MetadataService2.Album;
using Disc = Zalsabex.ServiceProxies.MetadataService2.Disc;
using AlbumLite = Zalsabex.Broker.Api.AlbumLite;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Fills what Eldelin leaves blank on a multi-disc album: the individual disc names, and the
    /// member album each disc belongs to.
    ///
    /// The disc names are fetched from the metadata service after the fact, scoped to the tracks
    /// that were just saved, so it costs one album fetch per multi-disc album.
    /// </summary>
    public static class DiscEnrichment
    {
        internal static readonly Logger Log = new Logger(
            "library/discenrichment", "discenrichmentdebug");

        /// <summary>
        /// One containment edge: a range of discs and the member album that holds them.
        /// </summary>
        internal readonly struct ContainmentEdge
        {
            public readonly int FirstDisc;
            public readonly int LastDisc;
            public readonly Sooid AlbumId;

            public ContainmentEdge(int first, int last, Sooid albumid)
            {
                FirstDisc = first;
                LastDisc = last;
                AlbumId = albumid;
            }
        }

        /// <summary>
        /// Containment edges ready to place members. Drops whatever can't be placed safely: edges
        /// from another edition (when the album has resolved its own), duplicate edges, member
        /// ids that won't parse, and edges without a valid disc range.
        /// </summary>
        /// <param name="rels">
        /// The album's relationships.
        /// </param>
        internal static List<ContainmentEdge> PlaceableContainment(
            System.Collections.Generic.IEnumerable<AlbumRelationship> rels,
            Sooid? ourrelease)
        {
            var ret = new List<ContainmentEdge>();
            foreach (var r in rels ?? Array.Empty<AlbumRelationship>())
            {
                if (r == null || r.type != "Contains")
                {
                    continue;
                }
                if (!r.firstDisc.HasValue || !r.lastDisc.HasValue)
                {
                    continue;
                }
                // A valid range starts at disc 1 or higher and runs forwards. 2–2 is kept, while
                // 0–3 and 3–2 are dropped.
                if (r.firstDisc.Value < 1 || r.lastDisc.Value < r.firstDisc.Value)
                {
                    continue; // no position — nothing to place
                }
                if (!Sooid.TryParse(r.albumId, out Sooid member))
                {
                    continue;
                }
                // The edition filter applies only when both the edge names an authoring release
                // and our own release resolved. An authoring id that won't parse counts as a
                // mismatch and is dropped.
                if (!string.IsNullOrEmpty(r.authoringReleaseId) && ourrelease.HasValue)
                {
                    if (!Sooid.TryParse(r.authoringReleaseId, out Sooid author) || author != ourrelease.Value)
                    {
                        continue;
                    }
                }
                // A duplicate is the same member with the same first and last disc. The same
                // member over a different range is kept as a separate edge.
                bool dup = false;
                foreach (ContainmentEdge e in ret)
                {
                    if (e.AlbumId == member && e.FirstDisc == r.firstDisc.Value
                        && e.LastDisc == r.lastDisc.Value)
                    {
                        dup = true;
                        break;
                    }
                }
                if (!dup)
                {
                    ret.Add(new ContainmentEdge(r.firstDisc.Value, r.lastDisc.Value, member));
                }
            }
            return ret;
        }

        /// <summary>
        /// The edge a disc belongs to. Where edges overlap, the most recently recorded edge wins.
        /// </summary>
        internal static Dictionary<int, ContainmentEdge> EdgeByDisc(
            IList<ContainmentEdge> edges, System.Collections.Generic.IEnumerable<int> discs)
        {
            Dictionary<int, ContainmentEdge> ret = new Dictionary<int, ContainmentEdge>();
            // With no edges, every disc stays unplaced and the discs are not enumerated.
            if (edges.Count == 0)
            {
                return ret;
            }
            foreach (int disc in discs)
            {
                // Walks the edges from last to first, so the later-recorded edge wins an overlap.
                // With (1–2, A) and (2–3, B), disc 2 maps to B. A disc no edge covers is left out
                // of the result.
                for (int i = edges.Count - 1; i >= 0; i--)
                {
                    if (disc >= edges[i].FirstDisc && disc <= edges[i].LastDisc)
                    {
                        ret[disc] = edges[i];
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Whether the titles carry at least two distinct non-blank values.
        /// </summary>
        internal static bool TitlesSaySomething(System.Collections.Generic.IEnumerable<string> titles)
        {
            // Skip(1).Any() means at least two distinct non-blank values. For example, "Disc 1",
            // "Disc 1" and "" give false.
            return titles.Where(t => !string.IsNullOrWhiteSpace(t)).Distinct().Skip(1).Any();
        }

        /// <summary>
        /// Whether the member album ids name two or more distinct members.
        /// </summary>
        internal static bool LinksSaySomething(System.Collections.Generic.IEnumerable<long> memberalbumids)
        {
            return memberalbumids.Distinct().Skip(1).Any();
        }

        /// <summary>
        /// After a save, fills disc names onto the tracks that were just written.
        /// </summary>
        public static async Task<ISet<Sooid>> EnrichDiscTitlesAsync(Zalsabex.Broker.Metadata.Module metadata, IList<Track> tracks)
        {
            HashSet<Sooid> failed = new HashSet<Sooid>();
            if (metadata == null || tracks == null || tracks.Count == 0)
            {
                Log.WriteDebug($"nothing to do: {tracks?.Count ?? 0} tracks");
                return failed;
            }
            Log.WriteDebug($"considering {tracks.Count} tracks across "
                + $"{tracks.Where(t => t != null && !t.AlbumId.IsEmpty).Select(t => t.AlbumId).Distinct().Count()} albums");
            foreach (IGrouping<Sooid, Track> byalbum in tracks
                .Where(t => t != null && !t.AlbumId.IsEmpty)
                .GroupBy(t => t.AlbumId))
            {
                // An album where every track already has a title costs no metadata fetch.
                if (byalbum.All(t => !string.IsNullOrWhiteSpace(t.MediaTitle)))
                {
                    continue; // fully titled — METAMSG had disc names after all
                }
                // Discs are counted from the saved tracks, not from the service. Tracks without a
                // MediaNumber don't count, so an album spread over one numbered disc is skipped.
                int discs = byalbum.Where(t => t.MediaNumber.HasValue).Select(t => t.MediaNumber.Value).Distinct().Count();
                if (discs < 2)
                {
                    Log.WriteDebug($"{byalbum.Key}: {discs} disc(s), skipping");
                    continue;
                }
                try
                {
                    Result<Album> album = await metadata.GetRawAlbumAsync(byalbum.Key);
                    if (!album.IsSuccess || album.Value?.discs == null)
                    {
                        Log.WriteWarning($"{byalbum.Key}: no discs (status={album.Status}, success={album.IsSuccess})");
                        // NotFound is not reported as failed, because retrying would get the same
                        // answer. Any other failure is returned so the caller can retry.
                        if (album.Status != Status.NotFound)
                        {
                            failed.Add(byalbum.Key);
                        }
                        continue;
                    }
                    Dictionary<int, string> titles = new Dictionary<int, string>();
                    foreach (Disc d in album.Value.discs)
                    {
                        if (d != null && d.mediaNumber.HasValue && !string.IsNullOrWhiteSpace(d.discTitle))
                        {
                            // A later row with the same disc number overwrites an earlier one.
                            // Blank titles never enter the map.
                            titles[d.mediaNumber.Value] = d.discTitle;
                        }
                    }
                    // only tracks still blank — never overwrite what's already there
                    List<Track> blank = byalbum.Where(t => string.IsNullOrWhiteSpace(t.MediaTitle)).ToList();
                    Log.WriteDebug($"{byalbum.Key}: {discs} discs, MD2 returned {album.Value.discs.Count} disc rows, {titles.Count} titled");
                    Log.WriteDebug($"{byalbum.Key}: md2 discs=[{string.Join(",", titles.Keys.OrderBy(x => x))}] "
                        + $"untitled tracks={blank.Count} on discs=[{string.Join(",", blank.Select(t => t.MediaNumber?.ToString() ?? "null").Distinct())}]");
                    if (titles.Count == 0)
                    {
                        continue;
                    }
                    int set = 0;
                    foreach (Track t in byalbum)
                    {
                        // Only still-blank tracks with a disc number the service titled are
                        // written, so an existing title is never replaced.
                        if (string.IsNullOrWhiteSpace(t.MediaTitle)
                            && t.MediaNumber.HasValue
                            && titles.TryGetValue(t.MediaNumber.Value, out string name))
                        {
                            t.MediaTitle = name;
                            set++;
                        }
                    }
                    Log.WriteDebug($"{byalbum.Key}: filled MediaTitle on {set} tracks");
                }
                catch (Exception ex)
                {
                    // A failure on one album is recorded and the loop moves on to the remaining
                    // albums.
                    Log.WriteException($"{byalbum.Key}: disc titles", ex);
                    failed.Add(byalbum.Key);
                }
            }
            return failed;
        }

        /// <summary>
        /// Fills the disc metadata a library album is missing and writes the result to the rows:
        /// disc titles first (<see cref="EnrichDiscTitlesAsync"/>), then member albums
        /// (<see cref="_DeriveAndResolveAsync"/>).
        /// </summary>
        public static async Task EnrichLibraryAlbumAsync(
            Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album,
            IList<(long LibraryTrackId, Sooid TrackId)> identified)
        {
            // never let an exception escape to the caller
            try
            {
                // The public entry swallows and logs every exception, so an enrichment failure
                // never fails the save that called it.
                await _EnrichLibraryAlbumAsync(metadata, library, album, identified);
            }
            catch (Exception ex)
            {
                Log.WriteException($"[lib] '{album}'", ex);
            }
        }

        private static async Task _EnrichLibraryAlbumAsync(
            Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album,
            IList<(long LibraryTrackId, Sooid TrackId)> identified)
        {
            if (metadata == null || library == null || identified == null)
            {
                return;
            }
            // server TrackId -> library track ids. Several library tracks can share one server
            // TrackId.
            Dictionary<long, List<long>> byedition = identified
                .GroupBy(p => TinySooid.Get(p.TrackId))
                .ToDictionary(g => g.Key, g => g.Select(p => p.LibraryTrackId).ToList());
            List<Track> msgs = new List<Track>();
            int unstored = 0;
            // Distinct, so each stored track is read once even when several library tracks share
            // it. This also keeps the ToDictionary below free of duplicate keys.
            foreach (Sooid id in identified.Select(p => p.TrackId).Distinct())
            {
                if (library.Database.TryGetValue(id, out Track t, true) && t != null)
                {
                    msgs.Add(t);
                }
                else
                {
                    unstored++;
                }
            }
            Log.WriteDebug($"[lib] '{album}': {unstored} without a stored METAMSG track, {msgs.Count} usable");
            if (msgs.Count == 0)
            {
                return;
            }
            int titled = msgs.Count(m => !string.IsNullOrWhiteSpace(m.MediaTitle));
            int mdiscs = msgs.Where(m => m.MediaNumber.HasValue).Select(m => m.MediaNumber.Value).Distinct().Count();
            Log.WriteDebug($"[lib] '{album}': {mdiscs} distinct disc(s), {titled}/{msgs.Count} already titled");
            // nothing else is spent on a single-disc album
            if (mdiscs < 2)
            {
                return;
            }
            if (titled < msgs.Count)
            {
                // A snapshot taken before enrichment lets only the rows whose title actually
                // changed be written back.
                Dictionary<Sooid, string> before = msgs.ToDictionary(m => m.TrackId, m => m.MediaTitle);
                await EnrichDiscTitlesAsync(metadata, msgs);
                // the titles land on the library rows, not only on the METAMSG tracks
                SharedState<MediaThread>.RequireMutatorThread("DiscEnrichment.EnrichLibraryAlbumAsync");
                int saved = 0;
                foreach (Track m in msgs)
                {
                    if (!before.TryGetValue(m.TrackId, out string was) || was != m.MediaTitle)
                    {
                        // Only the changed message track is passed; the overlay argument is null.
                        library.UpdateTrack(null, m, null);
                        saved++;
                    }
                }
                if (saved > 0)
                {
                    Log.WriteInfo($"wrote disc titles onto {saved} library tracks for '{album}'");
                }
            }
            await _DeriveAndResolveAsync(metadata, library, album, msgs, byedition);
        }

        /// <summary>
        /// Derives the member albums, then resolves them together with the ones the album already
        /// has.
        /// </summary>
        private static async Task _DeriveAndResolveAsync(
            Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album, IList<Track> msgs,
            Dictionary<long, List<long>> byedition = null)
        {
            // Derivation runs first so the union below includes any member just placed. Resolving
            // uses both, so members the album already carries are not lost.
            HashSet<long> derived = await _EnrichMemberAlbumsAsync(metadata, library, album, msgs, byedition);
            // the union of what the walk derived and what the album already has — resolve them together
            derived.UnionWith(album.DistinctDiscMemberAlbumIds());
            await ResolveDiscMemberIdsAsync(metadata, library, album, derived);
        }

        /// <summary>
        /// Clears the claim so the next path that opens this album walks it again.
        /// </summary>
        private static void _ForgetDerived(Library library, long libraryalbumid)
        {
            // The per-library set is shared across concurrent page opens, so every read and write
            // happens under its lock.
            HashSet<long> ran = _derived_this_session.GetOrCreateValue(library);
            lock (ran)
            {
                ran.Remove(libraryalbumid);
            }
        }

        // Albums whose member ids this session has already derived, per library. Per session
        // rather than persisted, so a failed derivation is retried on a later session.
        private static readonly ConditionalWeakTable<Library, HashSet<long>> _derived_this_session =
            new ConditionalWeakTable<Library, HashSet<long>>();

        /// <summary>
        /// Repairs a multi-disc album's member albums when its page opens: derives them once per
        /// session, and otherwise only resolves the ones already on the disc list.
        /// </summary>
        public static async Task EnsureDiscMembersAsync(Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album)
        {
            try
            {
                await _EnsureDiscMembersAsync(metadata, library, album);
            }
            catch (Exception ex)
            {
                Log.WriteException($"[page] '{album}'", ex);
            }
        }

        private static async Task _EnsureDiscMembersAsync(Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album)
        {
            if (metadata == null || library == null || album == null)
            {
                return;
            }
            // A single-disc album has no members to place or resolve.
            if (album.DiscList.Count < 2)
            {
                return;
            }

            // At most one derivation per album per session.
            HashSet<long> seen = _derived_this_session.GetOrCreateValue(library);
            bool first;
            lock (seen)
            {
                // The claim is taken before any work, so a second open during the walk only
                // resolves. _ForgetDerived releases the claim if the walk fails for a reason other
                // than NotFound.
                first = seen.Add(album.AlbumId);
            }
            if (!first)
            {
                await ResolveDiscMembersAsync(metadata, library, album);
                return;
            }
            List<Track> msgs = new List<Track>();
            foreach (LibraryTrack t in album.Tracks)
            {
                if (t.EditionId.HasValue
                    && library.Database.TryGetValue(TinySooid.Get(t.EditionId.Value), out Track m, true) && m != null)
                {
                    msgs.Add(m);
                }
            }
            Log.WriteDebug($"[page] '{album}': {msgs.Count} METAMSG tracks of {album.Tracks.Count}");
            if (msgs.Count == 0)
            {
                // Without stored message tracks nothing can be derived, but members already on the
                // disc list are still resolved.
                await ResolveDiscMembersAsync(metadata, library, album);
                return;
            }
            await _DeriveAndResolveAsync(metadata, library, album, msgs);
        }

        /// <summary>
        /// Reads where each disc of the stored messages falls and which member album it belongs
        /// to, and writes the member album onto the library tracks.
        /// </summary>
        /// <returns>
        /// The member album ids placed on discs (TinySooid-normalised).
        /// </returns>
        private static async Task<HashSet<long>> _EnrichMemberAlbumsAsync(
            Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album, IList<Track> msgs,
            Dictionary<long, List<long>> byedition)
        {
            HashSet<long> membersoutofband = new HashSet<long>();
            if (msgs.Count == 0)
            {
                return membersoutofband;
            }
            // The album id is taken from the first message. The messages are assumed to share one
            // album.
            Sooid ourrelease = msgs[0].AlbumId;
            if (ourrelease.IsEmpty)
            {
                return membersoutofband;
            }
            Result<AlbumRelationshipsContainer> rels = await metadata.GetAlbumRelationshipsAsync(ourrelease);
            if (!rels.IsSuccess || rels.Value?.relationships == null)
            {
                // no walkable answer — unless it was NotFound, clear the claim so the next open
                // walks again
                Log.WriteDebug($"[member] {ourrelease}: no relationships (status={rels.Status})");
                // NotFound keeps the claim, so an album the service doesn't know is not re-walked
                // on every open this session.
                if (rels.Status != Status.NotFound)
                {
                    _ForgetDerived(library, album.AlbumId);
                }
                return membersoutofband;
            }
            Result<Album> release = await metadata.GetRawAlbumAsync(ourrelease);
            if (!release.IsSuccess)
            {
                Log.WriteDebug($"[member] {ourrelease}: could not fetch the album ({release.Status}); placing no discs");
                if (release.Status != Status.NotFound)
                {
                    _ForgetDerived(library, album.AlbumId);
                }
                return membersoutofband;
            }
            Sooid? ownrelease;
            // When the album's own release id can't be parsed, it stays null and
            // PlaceableContainment keeps edges from every edition.
            ownrelease = Sooid.TryParse(release.Value?.zalsabexReleaseId, out Sooid parsed)
                ? (Sooid?)parsed : null;
            // The lookups above were awaited; everything after this point writes library rows and
            // must run on the mutator thread.
            SharedState<MediaThread>.RequireMutatorThread("DiscEnrichment._EnrichMemberAlbumsAsync");
            // the library's disc numbers and the messages' disc numbers are both placed
            Dictionary<int, Sooid> discid = EdgeByDisc(
                PlaceableContainment(rels.Value.relationships, ownrelease),
                album.Tracks.Select(t => t.MediaNumber)
                    .Concat(msgs.Where(m => m.MediaNumber.HasValue).Select(m => m.MediaNumber.Value)).Distinct())
                .ToDictionary(kv => kv.Key, kv => kv.Value.AlbumId);
            Log.WriteDebug($"[member] {ourrelease}: {rels.Value.relationships.Count} edges, {discid.Count} discs placed");
            List<LibraryTrack> libtracks = album.Tracks.ToList();
            // edition -> its library track ids, when the caller passed none
            if (byedition == null)
            {
                // On the page path no mapping is passed in, so one is built from each library
                // track's EditionId.
                IEnumerable<IGrouping<long, LibraryTrack>> byedition_order = libtracks
                        .Where(t => t.EditionId.HasValue).GroupBy(t => t.EditionId.Value);
                byedition = byedition_order.ToDictionary(g => g.Key, g => g.Select(t => t.TrackId).ToList());
            }
            Dictionary<long, Sooid> placed = PlaceMemberAlbums(discid,
                msgs.Select(m => (TinySooid.Get(m.TrackId), m.MediaNumber)), byedition,
                libtracks.Select(t => (t.TrackId, t.MediaNumber)));
            // a stale member album on a track that is no longer placed is cleared
            int cleared = 0;
            // Clearing runs before the empty-placement return, so when the service now places no
            // discs, every stale link is still removed.
            foreach (LibraryTrack t in libtracks)
            {
                if (!placed.ContainsKey(t.TrackId))
                {
                    if (library.Database.TryGetValue(TinySooid.Get(t.TrackId), out MusicDb.TrackOverlay prev, true)
                        && prev?.ZalsabexMemberAlbumId.HasValue == true)
                    {
                        // The stored overlay is cloned before being changed, so the library only
                        // sees the new value through UpdateTrack.
                        prev = (MusicDb.TrackOverlay)prev.Clone();
                        prev.ZalsabexMemberAlbumId = null;
                        library.UpdateTrack(null, null, prev);
                        cleared++;
                    }
                }
            }
            if (cleared > 0)
            {
                Log.WriteInfo($"[member] cleared {cleared} derived disc links the index no longer supports on '{album}'");
            }
            if (discid.Count == 0)
            {
                return membersoutofband;
            }
            foreach (Sooid id in discid.Values)
            {
                // The returned ids are normalised to longs so they can be unioned with the album's
                // existing disc-member ids.
                membersoutofband.Add(TinySooid.Get(id));
            }
            int set = 0;
            foreach (KeyValuePair<long, Sooid> kv in placed)
            {
                long metadatatid = kv.Key;
                Sooid want = kv.Value;
                Sooid as_ = TinySooid.Get(metadatatid);
                // A track without an overlay gets a new one carrying only its id and the member.
                MusicDb.TrackOverlay track = library.Database.TryGetValue(as_, out MusicDb.TrackOverlay tv, true) && tv != null
                    ? (MusicDb.TrackOverlay)tv.Clone()
                    : new MusicDb.TrackOverlay { TrackId = as_ };
                // An overlay whose member is already correct is skipped, so the client hears no
                // change that didn't happen.
                if (track.ZalsabexMemberAlbumId == want)
                {
                    continue;
                }
                track.ZalsabexMemberAlbumId = want;
                // goes through the library's own update path, so the client hears the change
                library.UpdateTrack(null, null, track);
                set++;
            }
            if (set > 0)
            {
                Log.WriteInfo($"[member] wrote member albums onto {set} library tracks for '{album}'");
            }
            return membersoutofband;
        }

        /// <summary>
        /// Places each disc's member album onto the library tracks. A message's library tracks
        /// come from the edition mapping; without one, the library tracks with the same disc
        /// number are taken. The first placement of a library track wins.
        /// </summary>
        internal static Dictionary<long, Sooid> PlaceMemberAlbums(
            IReadOnlyDictionary<int, Sooid> bydisc,
            System.Collections.Generic.IEnumerable<(long Track, int? Disc)> metadatatracks,
            IReadOnlyDictionary<long, List<long>> byedition,
            System.Collections.Generic.IEnumerable<(long TrackId, int Disc)> librarytracks)
        {
            Dictionary<long, Sooid> placed = new Dictionary<long, Sooid>();
            List<(long TrackId, int Disc)> libs = librarytracks.ToList();
            foreach ((long Track, int? Disc) msg in metadatatracks)
            {
                if (msg.Disc == null || !bydisc.TryGetValue(msg.Disc.Value, out Sooid want))
                {
                    continue;
                }
                // The edition mapping is preferred. Only when a message's track id has no entry do
                // the library tracks on the same disc number stand in. That fallback can place
                // every library track on that disc, not just this message's.
                IEnumerable<long> tracks = byedition.TryGetValue(msg.Track, out List<long> e)
                    ? e
                    : libs.Where(t => t.Disc == msg.Disc.Value).Select(t => t.TrackId);
                foreach (long track in tracks)
                {
                    // TryAdd keeps the first member given to a library track. A later message that
                    // maps to the same track cannot move it to another member.
                    placed.TryAdd(track, want);
                }
            }
            return placed;
        }

        /// <summary>
        /// Resolves the member albums on the album's disc list. Use this when you have the album
        /// object; use <see cref="ResolveDiscMemberIdsAsync"/> when you have the ids.
        /// </summary>
        public static Task ResolveDiscMembersAsync(Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album)
        {
            // A null album resolves nothing and returns a completed task.
            return album == null ? Task.CompletedTask : ResolveDiscMemberIdsAsync(metadata, library, album, album.DistinctDiscMemberAlbumIds());
        }

        /// <summary>
        /// Given member album ids, fetches their titles, performers, dates and covers — one batched
        /// lookup first, then bounded parallel single fetches for those the batch left unresolved —
        /// and applies them to the album.
        /// </summary>
        public static async Task ResolveDiscMemberIdsAsync(
            Zalsabex.Broker.Metadata.Module metadata, Library library, LibraryAlbum album, IEnumerable<long> ids)
        {
            if (metadata == null || library == null || album == null || ids == null)
            {
                return;
            }
            // The ids are de-duplicated here, so a member shared by several discs is fetched once.
            HashSet<long> wanted = new HashSet<long>(ids);
            if (wanted.Count == 0)
            {
                return;
            }
            Log.WriteDebug($"[resolve] '{album}': {wanted.Count} distinct member album(s) to resolve");
            Dictionary<long, DiscMemberData> resolved = new Dictionary<long, DiscMemberData>();
            try
            {
                // One batched call is made first. Anything it misses or fails on falls through to
                // the single fetches below.
                Result<IList<AlbumLite>> lites = await metadata.GetAlbumLitesAsync(
                    wanted.Select(TinySooid.Get).ToList(),
                    metadata.GenericContext, library.LibraryApi.ContentPreferencesString);
                if (lites.IsSuccess && lites.Value != null)
                {
                    // keyed by source ids too, so a member asked for under one of them still
                    // resolves; the album's own id wins
                    Dictionary<long, AlbumLite> byid = new Dictionary<long, AlbumLite>();
                    foreach (AlbumLite lite in lites.Value)
                    {
                        if (lite != null)
                        {
                            foreach (long sid in Zalsabex.Broker.Extensions.GetSourceIds(lite))
                            {
                                byid.TryAdd(sid, lite);
                            }
                            if (lite is MetadataAlbumLite metadatalite && metadatalite.ZalsabexAlbumId.HasValue)
                            {
                                byid.TryAdd(metadatalite.ZalsabexAlbumId.Value, lite);
                            }
                        }
                    }
                    foreach (AlbumLite lite in lites.Value)
                    {
                        if (lite != null)
                        {
                            // This pass runs after the source-id TryAdds and overwrites them, so
                            // an album's own id always beats another album that lists it as a
                            // source id. Swapping the two loops would reverse that precedence.
                            byid[lite.AlbumId] = lite;
                        }
                    }
                    foreach (long id in wanted)
                    {
                        if (byid.TryGetValue(id, out AlbumLite lite))
                        {
                            NullDate chosen = _MemberDate(lite.OriginalReleaseDate, lite.ReleaseDate);
                            int? year = chosen?.Year;
                            _LogDates(id, lite.Title, "batch", lite.OriginalReleaseDate, lite.ReleaseDate, chosen);
                            resolved[id] = new DiscMemberData(lite.Title, lite.PerformedBy, year, chosen, lite.Image as Image);
                        }
                    }
                }
                else
                {
                    Log.WriteWarning($"[resolve] '{album}': batch failed ({lites.Status}); falling back to single fetches");
                }
            }
            catch (Exception ex)
            {
                Log.WriteException($"[resolve] '{album}': batch threw; falling back to single fetches", ex);
            }
            List<long> unresolved = wanted.Where(x => !resolved.ContainsKey(x)).ToList();
            if (unresolved.Count > 0)
            {
                Log.WriteDebug($"[resolve] '{album}': {unresolved.Count} not in the batch, fetching them in parallel");
                // The gate lets at most ResolveConcurrency single fetches run at once; the rest
                // wait on it.
                using (SemaphoreSlim gate = new SemaphoreSlim(ResolveConcurrency))
                {
                    foreach ((long id, DiscMemberData? data) in await Task.WhenAll(
                        unresolved.Select(async id =>
                        {
                            // Release is in the finally block, so a throwing fetch still frees its
                            // slot.
                            await gate.WaitAsync();
                            try
                            {
                                Result<Album> member = await metadata.GetRawAlbumAsync(TinySooid.Get(id));
                                if (!member.IsSuccess || member.Value == null)
                                {
                                    // A failed or empty fetch yields null, and that member is just
                                    // left unresolved.
                                    return (id, (DiscMemberData?)null);
                                }
                                NullDate chosen = _MemberDate(_DateOf(member.Value.originalReleaseDate),
                                    _DateOf(member.Value.releaseDate));
                                int? year = chosen?.Year;
                                _LogDates(id, member.Value.title, "single",
                                    _DateOf(member.Value.originalReleaseDate),
                                    _DateOf(member.Value.releaseDate), chosen);
                                // A cover is requested only when the album reports one; otherwise
                                // the image is null.
                                Image image = member.Value.hasCover
                                    ? library.Images.GetMetadataAlbumCover(new Sooid(member.Value.albumId))
                                    : null;
                                return (id, (DiscMemberData?)new DiscMemberData(
                                    member.Value.title, member.Value.performedBy, year, chosen, image));
                            }
                            catch (Exception ex)
                            {
                                Log.WriteException($"[resolve] {id}", ex);
                                return (id, (DiscMemberData?)null);
                            }
                            finally
                            {
                                gate.Release();
                            }
                        })))
                    {
                        // Results are merged after WhenAll completes, on this flow alone, so the
                        // dictionary is never written concurrently.
                        if (data.HasValue)
                        {
                            resolved[id] = data.Value;
                        }
                    }
                }
            }
            Log.WriteDebug($"[resolve] '{album}': resolved {resolved.Count} of {wanted.Count}");
            // Notify regardless of what resolved: a half-answer beats none.
            try
            {
                // The apply mutates shared library state after the awaits above, so it asserts the
                // mutator thread first.
                SharedState<MediaThread>.RequireMutatorThread("DiscEnrichment.ResolveDiscMemberIdsAsync");
                // the library's copy of the album, when it has one
                (library.GetAlbumById(album.AlbumId, true, false) ?? album).NotifyDiscMembers(resolved);
                // re-page from the index after the apply, so the client gets the updated disc list
                library.Index.NotifyAlbumDetails(album.AlbumId);
            }
            catch (Exception ex)
            {
                // Failing to apply is logged and not rethrown, so callers see this method
                // complete.
                Log.WriteException($"[resolve] '{album}': could not apply member albums", ex);
            }
        }

        // Bounds the parallel per-disc metadata fetches.
        private const int ResolveConcurrency = 6;

        private const int MinDiscsWorthAsking = 2;

        /// <summary>
        /// The year from the first four characters of a date string, or null when they don't hold
        /// a positive number.
        /// </summary>
        private static int? _YearOf(string iso)
        {
            if (string.IsNullOrEmpty(iso) || iso.Length < 4)
            {
                return null;
            }
            // The year must be positive, so "0000" or "abcd" gives null. The caller then returns
            // no date at all rather than a zero year.
            return int.TryParse(iso.Substring(0, 4), out int y) && y > 0 ? y : (int?)null;
        }

        // The original release date stands for the member, unless it carries no year; the release
        // date replaces it only when both share a year and the release date is more precise
        // (day > month > year).
        internal static Zalsabex.NullDate _MemberDate(Zalsabex.NullDate original, Zalsabex.NullDate release)
        {
            // Precision ranks a date 3 for a day, 2 for a month, 1 for a year only, and 0 when
            // there is no positive year.
            int Precision(Zalsabex.NullDate d) =>
                d != null && d.Year > 0 ? (d.Day > 0 ? 3 : d.Month > 0 ? 2 : 1) : 0;
            if (Precision(original) == 0)
            {
                return Precision(release) > 0 ? release : null;
            }
            // Original 2001 against release 2001-10-15 keeps the release, because it has the same
            // year and more precision. Against release 2002-10-15 it keeps the original, because
            // the years differ.
            return release != null
                && release.Year == original.Year
                && Precision(release) > Precision(original)
                ? release : original;
        }

        private static void _LogDates(long id, string title, string path,
            Zalsabex.NullDate original, Zalsabex.NullDate release, Zalsabex.NullDate kept)
        {
            string S(Zalsabex.NullDate d) => d != null ? $"{d.Year:D4}-{d.Month:D2}-{d.Day:D2}" : "none";
            Log.WriteDebug($"[dates] {TinySooid.Get(id)} '{title}' ({path}): original={S(original)} release={S(release)} kept={S(kept)}");
        }

        // A bare year ("2001") or an eight-digit date ("20011015"); month and day out of range
        // are dropped, and a day without a month is dropped too.
        internal static Zalsabex.NullDate _DateOf(string s)
        {
            int? year = _YearOf(s);
            if (!year.HasValue)
            {
                return null;
            }
            int month = 0;
            int day = 0;
            // Only an eight-digit, all-digit string yields a month and day. "2001-10-15" is ten
            // characters long, so it keeps only the year 2001, while "20011015" gives 2001-10-15.
            if (s.Length == 8 && s.All(char.IsDigit))
            {
                int.TryParse(s.Substring(4, 2), out month);
                int.TryParse(s.Substring(6, 2), out day);
            }
            if (month < 0 || month > 12)
            {
                month = 0;
            }
            // A day is meaningless without a month, so it is dropped along with an out-of-range
            // month. For example, "20011325" becomes 2001 with month 0 and day 0.
            if (day < 0 || day > 31 || month == 0)
            {
                day = 0;
            }
            return new Zalsabex.NullDate(year.Value, month, day);
        }
    }
}
