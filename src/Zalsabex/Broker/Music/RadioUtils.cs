/*
 * Decides what a listening profile may hear from the music library and picks seed tracks for a
 * radio-style play spec. The CanPlay checks form a chain: a track is playable only if its folders,
 * its album and each main performer of that album pass ban, hidden and reference tests. The lite
 * overloads hand off to the library overloads whenever the object is really a library type.
 * GetPreplayTrack draws a bounded random chunk of the spec's ids or query results, expands them to
 * tracks through those checks, and passes the set to GetRandomPickTrack, which favors picks.
 * MakeDescription resolves a spec's ids into readable names, and the remaining helpers build
 * ordered track lists or collect tracks credited to a set of performers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Sockets;

using Base;
using Eldelin;

using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;

namespace Zalsabex.Broker.Music
{
    using PerformerLite = Zalsabex.Broker.Api.PerformerLite;
    using AlbumLite = Zalsabex.Broker.Api.AlbumLite;
    using TrackLite = Zalsabex.Broker.Api.TrackLite;
    using PerformerRelationshipType = Eldelin.Msg.Metadata.PerformerRelationshipType;
    /// <summary>
    /// Stateless helpers: every method takes the library, profile id and objects it needs as
    /// arguments and keeps nothing between calls.
    /// </summary>
    internal static class RadioUtils
    {
        /// <summary>
        /// An album counts as a pick when it carries the shared pick flag or this profile has
        /// marked it favorite; GetPrimaryAlbum and GetRandomPickTrack rank by this.
        /// </summary>
        public static bool IsPick(Sooid profileid, LibraryAlbum album)
        {
            return album.IsPick || album.GetIsFavorite(profileid.GuidData);
        }

        /// <summary>
        /// Same rule for tracks: the shared pick flag or this profile's favorite mark.
        /// </summary>
        public static bool IsPick(Sooid profileid, LibraryTrack track)
        {
            return track.IsPick || track.GetIsFavorite(profileid.GuidData);
        }

        /// <summary>
        /// Treats two tracks as the same when they are the same object, or when their sort keys
        /// match and their aggregated artist sets share at least one performer. For example, two
        /// tracks with equal sort keys and artists {X, Y} and {Y} count as the same; with {X} and
        /// {Z} they do not.
        /// </summary>
        public static bool AreTracksPrettyMuchTheSame(LibraryTrack a, LibraryTrack b)
        {
            // sigh, without better dupes work in liveMmc, this is rather needed.
            if (a == b) return true;

            // Different sort keys end the check before any artist set is read.
            if (a.SortKey != b.SortKey)
            {
                return false;
            }

            HashSet<LibraryPerformer> performersa = a.AggregatedArtists;
            HashSet<LibraryPerformer> performersb = b.AggregatedArtists;

            // weak but sufficient impl?
            foreach (LibraryPerformer p in performersa)
            {
                // One shared performer is enough, so the loop returns on the first match; an empty
                // first set always gives false.
                if (performersb.Contains(p))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a display description of a spec: criteria, genres and labels are assigned
        /// straight across, while each id list is resolved against the library into names. Ids that
        /// do not resolve, or whose object has no references, are left out without error, so the
        /// description can hold fewer entries than the spec has ids.
        /// </summary>
        public static Zalsabex.Broker.Api.SwimDescription MakeDescription(Library library, SwimMediaSpec spec)
        {
            // PT.Start here is paired with PT.End just before the return; the two must stay
            // matched around the body.
            PT.Start("MakeDescription");

            var desc = new Zalsabex.Broker.Api.SwimDescription
            {
                LimitToSeed = spec.LimitToSeed,
                Genres = spec.Genres,
                Labels = spec.Labels,
                AlbumCriteria = spec.AlbumCriteria,
                TrackCriteria = spec.TrackCriteria,
                PerformerCriteria = spec.PerformerCriteria,
                ComposerCriteria = spec.ComposerCriteria,
                WorkCriteria = spec.WorkCriteria,
            };

            // Tags keep both their id and name; tags missing from the library are skipped.
            foreach(var tagid in spec.Tags)
            {
                var tag = library.GetTag(tagid);
                if (tag != null)
                {
                    desc.Tags.Add(new Zalsabex.Broker.Api.SwimTagDescription{ TagId = tagid, Name=tag.Name });
                }
            }

            // Playlists are looked up through the playlist manager and only their names are kept;
            // unknown ids are dropped.
            foreach(var playlistid in spec.Playlists)
            {
                var playlist = library.PlaylistManager.GetPlaylistById(playlistid);
                if (playlist != null)
                    desc.Playlists.Add(playlist.Name);
            }

            // Composers and performers use the same lookup and must still have references to be
            // named.
            foreach(var composerid in spec.ComposerIds)
            {
                var composer = library.GetPerformerById(composerid, false, false);
                if (composer != null && composer.HasReferences)
                    desc.Composers.Add(composer.Name);
            }

            foreach (var performerid in spec.PerformerIds)
            {
                var performer = library.GetPerformerById(performerid, false, false);
                if (performer != null && performer.HasReferences)
                    desc.Performers.Add(performer.Name);
            }

            // Tracks come from the lite lookup and, unlike albums below, get no reference check;
            // each carries its album's title, performed-by text and main performer names.
            foreach (var trackid in spec.TrackIds)
            {
                var track = library.GetTrackLite(trackid);
                if (track != null)
                {
                    var performers = new List<string>();
                    foreach(var performer in track.Album.MainPerformers)
                        performers.Add(performer.Name);

                    desc.Tracks.Add(new Zalsabex.Broker.Api.SwimTrackDescription{
                        Title = track.Title,
                        Album = new Zalsabex.Broker.Api.SwimAlbumDescription{
                            Title = track.Album.Title,
                            PerformedBy = track.Album.PerformedBy,
                            MainPerformers = performers 
                        }});
                }
            }

            foreach (var albumid in spec.AlbumIds)
            {
                var album = library.GetAlbumById(albumid, false, false);
                if (album != null && album.HasReferences)
                {
                    var performers = new List<string>();
                    foreach(var performer in album.MainPerformers)
                    {
                        // Main performer names are filtered by null and references, so an album
                        // whose performers are all unreferenced is still listed, with an empty
                        // performer list.
                        if (performer != null && performer.HasReferences) 
                            performers.Add(performer.Name);
                    }


                    desc.Albums.Add(new Zalsabex.Broker.Api.SwimAlbumDescription{ 
                        Title = album.Title, 
                        PerformedBy = album.PerformedBy, 
                        MainPerformers = performers});
                }
            }

            // Works list their referenced composers by name.
            foreach (var workid in spec.WorkIds)
            {
                var work = library.GetWorkById(workid, false, false);
                if (work != null && work.HasReferences)
                {
                    var composers = new List<string>();
                    foreach(var composer in work.Composers)
                    {
                        if (composer != null && composer.HasReferences) 
                            composers.Add(composer.Name);
                    }

                    desc.Works.Add(new Zalsabex.Broker.Api.SwimWorkDescription{ 
                        Title = work.Title, 
                        Composers = composers});
                }
            }

            // A performance is described only when both it and its work still have references.
            // Performer names are gathered from the main performers of every track, so a name
            // repeats once per track it appears on.
            foreach (var perfid in spec.PerformanceIds)
            {
                var performance = library.GetPerformanceById(perfid, false);
                if (performance != null && performance.HasReferences)
                {
                    var thework = performance.Work;

                    if (thework != null && thework.HasReferences)
                    {
                        var composers = new List<string>();
                        foreach(var composer in thework.Composers)
                        {
                            if (composer != null && composer.HasReferences) 
                                composers.Add(composer.Name);
                        }

                        var performers = new List<string>();
                        foreach(var track in performance.Tracks)
                        {
                            foreach(var performer in track.MainPerformers)
                            {
                                if (performer != null && performer.HasReferences) 
                                    performers.Add(performer.Name);
                            }
                        }

                        desc.Performances.Add(new Zalsabex.Broker.Api.SwimPerformanceDescription{ 
                            Work = new Zalsabex.Broker.Api.SwimWorkDescription{
                                Title = thework.Title, 
                                Composers = composers},
                            MainPerformers = performers});
                    }
                }
            }
            PT.End();
            return desc;
        }

        /// <summary>
        /// A library performer is playable when it exists and has references; the profile's ban is
        /// checked unless allowbanned is set.
        /// </summary>
        public static bool CanPlayPerformer(LibraryPerformer performer, Sooid profileid, bool allowbanned = false)
        {
            return performer != null && performer.HasReferences
                && (allowbanned || !performer.GetIsBanned(profileid.ToProfileGuid()));
        }

        /// <summary>
        /// Checks a lite performer: a metadata performer's own ban is tested first, then each
        /// source id is resolved to a library performer, and any one banned for this profile makes
        /// it unplayable. Source ids that do not resolve are ignored, so a performer with no
        /// resolvable sources passes.
        /// </summary>
        public static bool CanPlayPerformer(Library library, PerformerLite performer, Sooid profileid, bool allowbanned = false)
        {
            if (performer == null) return false;
            {
                // The as-cast yields null for any other lite type, which skips this first test.
                Zalsabex.Broker.Metadata.MetadataPerformerLite mpl = performer as Zalsabex.Broker.Metadata.MetadataPerformerLite;
                if (mpl != null && mpl.GetIsBanned(profileid.ToProfileGuid())) return false;
            }

            foreach(long id in performer.GetSourceIds())
            {
                var lp = library.GetPerformerById(id, true, false);
                if (lp != null)
                    if (lp.GetIsBanned(profileid.ToProfileGuid())) return false;
            }

            return true;
        }

        /// <summary>
        /// Same rule as for performers: present, referenced and, unless allowbanned, not banned for
        /// the profile.
        /// </summary>
        public static bool CanPlayWork(LibraryWork work, Sooid profileid, bool allowbanned = false)
        {
            return work != null && work.HasReferences 
                && (allowbanned || !work.GetIsBanned(profileid.ToProfileGuid()));
        }

        /// <summary>
        /// Lite album check: when the object is really a LibraryAlbum the library overload decides.
        /// Otherwise every main performer must pass the lite performer check, and per-source album
        /// bans are read only when allowbanned is off and the library API does not support global
        /// bans.
        /// </summary>
        public static bool CanPlayAlbum(Library library, AlbumLite album, Sooid profileid, bool allowdupes = false, bool allowbanned = false)
        {
            if (album == null) return false;
            LibraryAlbum la = album as LibraryAlbum;
            if (la != null) return CanPlayAlbum(la, profileid, allowdupes, allowbanned);
            
            foreach (var mp in album.MainPerformers)
            {
                if (!CanPlayPerformer(library, mp, profileid, allowbanned)) return false;
            }

            if (!allowbanned && !library.LibraryApi.SupportsGlobalBans)
            {
                foreach (long id in album.GetSourceIds())
                {
                    var lp = library.GetAlbumById(id, true, false);
                    if (lp != null)
                        if (lp.GetIsBanned(profileid.ToProfileGuid())) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A library album needs every main performer playable, references, and, unless the flags
        /// allow it, must be neither hidden nor banned. An album with no main performers skips the
        /// performer test entirely.
        /// </summary>
        public static bool CanPlayAlbum(LibraryAlbum album, Sooid profileid, bool allowdupes = false, bool allowbanned = false)
        {
            if (album == null) return false;

            foreach (var mp in album.MainPerformers)
            {
                if (!CanPlayPerformer(mp, profileid, allowbanned)) return false;
            }

            return album.HasReferences
                && (allowdupes || !album.IsHidden)
                && (allowbanned || !album.GetIsBanned(profileid.ToProfileGuid()));
        }

        /// <summary>
        /// A track must pass the folder chain, its album, references, availability, and the hidden
        /// and ban tests; allowdupes lets hidden tracks and hidden albums through.
        /// </summary>
        public static bool CanPlayTrack(LibraryTrack track, Sooid profileid, bool allowdupes = false, bool allowbanned = false)
        {
            if (track == null) return false;

            if (!allowbanned)
            {
                // Walks from the track's folder up through each parent; a ban on any ancestor
                // folder blocks the track. The walk ends when a parent is null.
                for (LibraryFolder folder = track.Folder; folder != null; folder = (LibraryFolder)folder.Parent)
                {
                    if (folder.GetIsBanned(profileid.ToProfileGuid())) return false;
                }
            }

            // The album check runs first, so a track on a banned album or under a banned main
            // performer fails even when the track itself is fine.
            return CanPlayAlbum(track.Album, profileid, allowdupes, allowbanned)
                && track.HasReferences
                && track.IsAvailable
                && (allowdupes || !track.IsTrackHidden)
                && (allowbanned || !track.GetIsBanned(profileid.ToProfileGuid()));
        }

        /// <summary>
        /// Lite track check: a real LibraryTrack takes the library path; otherwise the track must
        /// be available and playable and its album must pass the lite album check.
        /// </summary>
        public static bool CanPlayTrack(Library library, TrackLite track, Sooid profileid, bool allowdupes=false, bool allowbanned = false)
        {
            if (track == null) return false;
            LibraryTrack lt = track as LibraryTrack;
            if (lt != null) return CanPlayTrack(lt, profileid, allowdupes, allowbanned);
            return track != null && track.IsAvailable && track.IsPlayable && CanPlayAlbum(library, track.Album, profileid, allowdupes, allowbanned); 
        }

        /// <summary>
        /// Picks one track to start playing for a spec. Only the first non-empty source is used, in
        /// this order: track ids, album ids, composer ids, performer ids, work ids, performance
        /// ids, then album, performer, composer, track and work criteria. Each source is cut to a
        /// random chunk, expanded to tracks, filtered by CanPlayTrack, narrowed by pred when given,
        /// and one track is drawn with picks preferred. Returns null when nothing survives.
        /// </summary>
        public static LibraryTrack GetPreplayTrack(SwimMediaSpec spec, 
            Library library, 
            Sooid profileid, 
            Predicate<LibraryTrack> pred = null)
        {
            // A set, so a track reached through several ids enters the draw only once.
            HashSet<LibraryTrack> candidates = new HashSet<LibraryTrack>();

            if (spec.TrackIds.Count > 0)
            {
                // GetRandomChunk yields every id when there are fewer than 2000, otherwise 2000
                // consecutive ids from a random start; with 5000 ids the start falls between 0 and
                // 3000. The chunk sizes below bound how much of a large spec is scanned.
                foreach (long trackid in spec.TrackIds.GetRandomChunk(2000))
                {
                    LibraryTrack track = library.GetTrackById(trackid, true, false);
                    // Explicitly named tracks and albums pass allowdupes true, so hidden ones may
                    // still play; the branches that reach tracks through works, performers or
                    // performances pass false.
                    if (RadioUtils.CanPlayTrack(track, profileid, true, false))
                        candidates.Add(track);
                }   
            }
            else if (spec.AlbumIds.Count > 0)
            {
                // Album ids are capped at 250, and each playable album contributes all its
                // playable tracks.
                foreach(long albumid in spec.AlbumIds.GetRandomChunk(250))
                {
                    LibraryAlbum album = library.GetAlbumById(albumid, true, false);
                    if (RadioUtils.CanPlayAlbum(album, profileid, true, false))
                    {
                        foreach (LibraryTrack track in album.Tracks)
                        {
                            if (RadioUtils.CanPlayTrack(track, profileid, true, false))
                                candidates.Add(track);
                        }
                    }
                }
            }
            else if (spec.ComposerIds.Count > 0)
            {
                // Each composer is expanded through up to 25 of its works, and each work
                // contributes only the tracks of its best performance.
                foreach (long composerid in spec.ComposerIds.GetRandomChunk(100))
                {
                    LibraryPerformer composer = library.GetPerformerById(composerid, true, false);
                    if (composer != null && composer.HasReferences)
                    {
                        foreach (LibraryWork work in composer.Works.ToList().GetRandomChunk(25))
                        {
                            if (work != null && work.HasReferences)
                            {
                                LibraryPerformance performance = work.BestPerformance;
                                if (performance != null && performance.HasReferences)
                                {
                                    foreach (LibraryTrack track in performance.Tracks)
                                    {
                                        if (RadioUtils.CanPlayTrack(track, profileid, false, false))
                                            candidates.Add(track);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (spec.PerformerIds.Count > 0)
            {
                // Performer branches gather candidate albums across all chosen performers, then
                // draw only from the single album GetPrimaryAlbum chooses.
                HashSet<LibraryAlbum> albums = new HashSet<LibraryAlbum>();
                foreach (long performerid in spec.PerformerIds.GetRandomChunk(100))
                {
                    LibraryPerformer performer = library.GetPerformerById(performerid, true, false);
                    if (performer != null && performer.HasReferences)
                    {
                        // GetMainOrCreditAlbums gives main albums, or credited albums when no main
                        // album is playable; the set removes repeats between performers.
                        foreach (var album in GetMainOrCreditAlbums(library, performer, profileid))
                        {
                            albums.Add(album);
                        }
                    }
                }

                if (albums.Count > 0)
                {
                    foreach (var track in RadioUtils.GetPrimaryAlbum(profileid, albums).Tracks)
                    {
                        if (RadioUtils.CanPlayTrack(track, profileid, false, false))
                            candidates.Add(track);
                    }
                }
            }

            else if (spec.WorkIds.Count > 0)
            {
                foreach(long workid in spec.WorkIds.GetRandomChunk(250))
                {
                    LibraryWork work = library.GetWorkById(workid, true, false);
                    if (work != null && work.HasReferences)
                    {
                        LibraryPerformance performance = work.BestPerformance;
                        if (performance != null && performance.HasReferences)
                        {
                            foreach (LibraryTrack track in performance.Tracks)
                            {
                                if (RadioUtils.CanPlayTrack(track, profileid, false, false))
                                    candidates.Add(track);
                            }
                        }
                    }
                }
            }
            else if (spec.PerformanceIds.Count > 0)
            {
                foreach(long performanceid in spec.PerformanceIds.GetRandomChunk(250))
                {
                    LibraryPerformance performance = library.GetPerformanceById(performanceid, true);
                    if (performance != null && performance.HasReferences)
                    {
                        foreach (LibraryTrack track in performance.Tracks)
                        {
                            if (RadioUtils.CanPlayTrack(track, profileid, false, false))
                                candidates.Add(track);
                        }
                    }
                }
            }
            else if (spec.AlbumCriteria != null)
            {
                // Criteria branches chunk the spec's query results with the same sizes as the
                // matching id branches.
                foreach (LibraryAlbum album in spec.PerformAlbumQuery(library, profileid).GetRandomChunk(250))
                {
                    if (RadioUtils.CanPlayAlbum(album, profileid, true, false))
                    {
                        foreach (LibraryTrack track in album.Tracks)
                        {
                            if (RadioUtils.CanPlayTrack(track, profileid, true, false))
                                candidates.Add(track);
                        }
                    }
                }
            }
            else if (spec.PerformerCriteria != null)
            {
                HashSet<LibraryAlbum> albums = new HashSet<LibraryAlbum>();
                foreach (LibraryPerformer performer in spec.PerformPerformerQuery(library, profileid).GetRandomChunk(100))
                {
                    if (performer != null && performer.HasReferences)
                    {
                        foreach(var album in GetMainOrCreditAlbums(library, performer, profileid))
                        {
                            albums.Add(album);
                        }                        
                    }
                }

                if (albums.Count > 0)
                {
                    foreach (var track in RadioUtils.GetPrimaryAlbum(profileid, albums).Tracks)
                    {
                        if (RadioUtils.CanPlayTrack(track, profileid, false, false))
                            candidates.Add(track);
                    }
                }
            }
            else if (spec.ComposerCriteria != null)
            {
                foreach (LibraryPerformer composer in spec.PerformComposerQuery(library, profileid).GetRandomChunk(100))
                {
                    if (composer != null && composer.HasReferences)
                    {
                        foreach (LibraryWork work in composer.Works.ToList().GetRandomChunk(25))
                        {
                            if (work != null && work.HasReferences)
                            {
                                LibraryPerformance performance = work.BestPerformance;
                                if (performance != null && performance.HasReferences)
                                {
                                    foreach (LibraryTrack track in performance.Tracks)
                                    {
                                        if (RadioUtils.CanPlayTrack(track, profileid, false, false))
                                            candidates.Add(track);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (spec.TrackCriteria != null)
            {
                foreach (LibraryTrack track in spec.PerformTrackQuery(library, profileid).GetRandomChunk(2000))
                {
                    if (RadioUtils.CanPlayTrack(track, profileid, true, false))
                        candidates.Add(track);
                }
            }
            else if (spec.WorkCriteria != null)
            {
                foreach (LibraryWork work in spec.PerformWorkQuery(library, profileid).GetRandomChunk(250))
                {
                    if (work != null && work.HasReferences)
                    {
                        LibraryPerformance performance = work.BestPerformance;
                        if (performance != null && performance.HasReferences)
                        {
                            foreach (LibraryTrack track in performance.Tracks)
                            {
                                if (RadioUtils.CanPlayTrack(track, profileid, false, false))
                                    candidates.Add(track);
                            }
                        }
                    }
                }
            }

            // pred runs after the candidates are gathered, so it can only narrow the set; if it
            // rejects them all, the method returns null.
            if (pred != null)
                candidates = candidates.Where(x => pred(x)).ToSet();

            // GetRandomPickTrack also returns null for an empty set; this check only skips that
            // call.
            if (candidates.Count > 0)
            {
                return GetRandomPickTrack(profileid, candidates);
            }
            return null;
        }

        /// <summary>
        /// Lazily yields the playable, non-hidden albums a performer appears on. Main albums come
        /// first; only when none of them is playable does it visit every album in the library,
        /// looking for one credited to the performer. Credit matches compare performers by
        /// reference.
        /// </summary>
        public static IEnumerable<LibraryAlbum> GetMainOrCreditAlbums(Library library, LibraryPerformer performer, Sooid profileid)
        {
            bool foundmain = false;

            // don't show an album twice.  surely there are better ways to do this...
            HashSet<LibraryAlbum> seen=new HashSet<LibraryAlbum>();

            foreach (var album in performer.MainAlbums)
            {
                if (CanPlayAlbum(album, profileid, false, false) && !seen.Contains(album))
                {
                    foundmain = true;
                    seen.Add(album);
                    yield return album;
                }
            }

            // foundmain is set only once a main album passes, so a performer whose main albums are
            // all banned or hidden falls through to the credit scan.
            if (!foundmain)
            {
                foreach (var album in library.Albums)
                {
                    if (CanPlayAlbum(album, profileid, false, false) && !seen.Contains(album))
                    {
                        foreach(var credit in album.Credits)
                        {
                            // break stops after the first matching credit, so an album is yielded
                            // once even if the performer holds several credits on it.
                            if (credit.Performer == performer)
                            {
                                seen.Add(album);
                                yield return album;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses one album by preference: a pick beats any non-pick, then higher rating wins,
        /// then later date. Returns null for an empty sequence and falls back to the first album
        /// when neither choice was ever set. Any and First enumerate the sequence again, so a lazy
        /// source is evaluated more than once.
        /// </summary>
        public static LibraryAlbum GetPrimaryAlbum(Sooid profileid, IEnumerable<LibraryAlbum> albums)
        {
            if (!albums.Any())
            {
                return null;
            }

            LibraryAlbum choice1 = null;
            bool choice1_ispick = false;
            int choice1_rating = 0;
            NullDateValue choice1_date = NullDateValue.Empty;

            LibraryAlbum choice2 = null;
            NullDateValue choice2_date = NullDateValue.Empty;
           
            foreach (LibraryAlbum album in albums)
            {
                // Logic flow:
                //   Pick > rating > date > anything

                if (choice1_ispick != RadioUtils.IsPick(profileid, album))
                {
                    // Pick status differs from the current choice: a pick replaces a non-pick
                    // choice, while a non-pick never displaces a pick. Example: A (no pick, rating
                    // 3), B (pick, rating 1), C (no pick, rating 5) ends with B.
                    if (!choice1_ispick)
                    {
                        choice1 = album;
                        choice1_ispick = RadioUtils.IsPick(profileid, album);
                        choice1_rating = album.Rating;
                        choice1_date = album.Date;
                    }
                }
                else
                {
                    // Same pick status: the higher rating wins, and on equal rating the later date
                    // wins. The first non-pick album is taken only if its rating is above zero or
                    // its date is later than the empty starting date.
                    if (album.Rating > choice1_rating)
                    {
                        choice1 = album;
                        choice1_ispick = RadioUtils.IsPick(profileid, album);
                        choice1_rating = album.Rating;
                        choice1_date = album.Date;
                    }
                    else if (album.Rating == choice1_rating && album.Date > choice1_date)
                    {
                        choice1 = album;
                        choice1_ispick = RadioUtils.IsPick(profileid, album);
                        choice1_rating = album.Rating;
                        choice1_date = album.Date;
                    }

                    // choice2 follows the latest date seen, compared against choice1's date after
                    // any update above; it only matters when choice1 stays null.
                    if (album.Date > choice1_date)
                    {
                        choice2 = album;
                        choice2_date = album.Date;
                    }
                }
            }

            // Fallback order: the ranked choice, then the latest-dated album, then simply the
            // first one.
            return choice1 ?? choice2 ?? albums.First();
        }

        /// <summary>
        /// Draws from one album's tracks with the same pick preference.
        /// </summary>
        public static LibraryTrack GetRandomPickTrack(Sooid profileid, LibraryAlbum album)
        {
            return RadioUtils.GetRandomPickTrack(profileid, album.Tracks);
        }

        /// <summary>
        /// Returns a random track, drawn only among picks when at least one exists, otherwise among
        /// all tracks, and null when there are none. With ten tracks of which two are picks, the
        /// index falls in 0 to 1 of the picks.
        /// </summary>
        public static LibraryTrack GetRandomPickTrack(Sooid profileid, IEnumerable<LibraryTrack> tracks)
        {
            if (!tracks.Any())
            {
                return null;
            }

            // if there are any picks, prefer those 
            var picks = tracks.Where(o => RadioUtils.IsPick(profileid, o));
            // picks is a deferred query, so Any, Count and ElementAt each re-run IsPick over the
            // tracks.
            if (!picks.Any())
                picks = tracks;

            // A new Random is created on each call.
            var r = new Random();
            var index = r.Next(picks.Count());
            return picks.ElementAt(index);
        }

        /// <summary>
        /// Builds a play list in album order, where each playable album contributes its tracks in
        /// track order. Tracks inside are filtered only by their own ban and hidden flags.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryAlbum> albums, bool allowbanned=false)
        {
            List<LibraryTrack> tracks = new List<LibraryTrack>();
            foreach (LibraryAlbum album in albums)
            {
                if (RadioUtils.CanPlayAlbum(album, profileid, false, allowbanned))
                {
                    foreach (LibraryTrack track in album.TracksInOrder)
                    {
                        if ((allowbanned || !track.GetIsBanned(profileid.ToProfileGuid())) && !track.IsTrackHidden)
                            tracks.Add(track);
                    }
                }
            }

            return tracks;
        }

        /// <summary>
        /// Same idea for works: each work not banned for the profile contributes its best
        /// performance's tracks, minus banned and hidden ones. A work without a best performance
        /// adds nothing.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryWork> works, bool allowbanned)
        {
            List<LibraryTrack> tracks = new List<LibraryTrack>();
            foreach(var work in works)
            {
                if (allowbanned || !work.GetIsBanned(profileid.ToProfileGuid()))
                {
                    if (work.BestPerformance != null)
                    {
                        foreach(var track in work.BestPerformance.Tracks)
                        {
                            if ((allowbanned || !track.GetIsBanned(profileid.ToProfileGuid())) && !track.IsTrackHidden)
                                tracks.Add(track);
                        }
                    }
                }
            }

            return tracks;
        }

        /// <summary>
        /// Defers to the relationship type's own curated-album test.
        /// </summary>
        public static bool IsRelevantAlbumRelationship(AlbumRelationshipData rel)
        {
            return rel.RelationshipType.IsCuratedAlbumRelationship();
        }

        /// <summary>
        /// Relationship types that tie performers closely, such as membership, conducting or
        /// soloist roles.
        /// </summary>
        public static bool IsMajorPerformerRelationship(PerformerRelationshipData rel)
        {
            return  rel.RelationshipType == PerformerRelationshipType.MemberOf
                || rel.RelationshipType == PerformerRelationshipType.Conducted
                || rel.RelationshipType == PerformerRelationshipType.Soloist
                || rel.RelationshipType == PerformerRelationshipType.Artist
                || rel.RelationshipType == PerformerRelationshipType.Soundscape
                // or default so we don't have to keep this updated
                || rel.RelationshipType == PerformerRelationshipType.Messaging_Unknown;
        }

        /// <summary>
        /// Looser ties: alternate performing names and characters.
        /// </summary>
        public static bool IsMinorPerformerRelationship(PerformerRelationshipData rel)
        {
            return rel.RelationshipType == PerformerRelationshipType.AlsoPerformedAs
                || rel.RelationshipType == PerformerRelationshipType.IsCharacter;
        }

        /// <summary>
        /// Lazily yields playable tracks from every album whose album-level credits name any of the
        /// given performers; one matching credit is enough. Every album in the library is visited.
        /// </summary>
        public static IEnumerable<LibraryTrack> GetCreditAlbumTracks(Library library, HashSet<LibraryPerformer> performers, Sooid profileid, bool allowbanned)
        {
            HashSet<LibraryTrack> seen = new HashSet<LibraryTrack>();
            foreach (LibraryAlbum album in library.Albums)
            {
                if (album != null && album.HasReferences)
                {
                    bool found = false;
                    foreach(var credit in album.Credits)
                    {
                        if (performers.Contains(credit.Performer))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        // Each track is checked with CanPlayTrack on its own, so hidden or banned
                        // tracks on a credited album are skipped.
                        foreach (LibraryTrack t in album.Tracks)
                        {
                            if (RadioUtils.CanPlayTrack(t, profileid, false, allowbanned) && !seen.Contains(t))
                                yield return t;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields playable tracks for a set of performers in two passes: first the tracks of
        /// each performer's main albums, then any other track in the library with a primary,
        /// featured or guest artist credit for one of them. seen carries across both passes, so a
        /// track is yielded at most once.
        /// </summary>
        public static IEnumerable<LibraryTrack> GetMainAndCreditTracks(Library library, HashSet<LibraryPerformer> performers, Sooid profileid, bool allowbanned)
        {
            HashSet<LibraryTrack> seen = new HashSet<LibraryTrack>();
            // first of all, primary albums, which we accept un-conditionally
            foreach (var performer in performers)
            {
                // Main albums need only references here; each track still goes through
                // CanPlayTrack.
                foreach (LibraryAlbum album in performer.MainAlbums)
                {
                    if (album != null && album.HasReferences)
                    {
                        foreach(LibraryTrack t in album.Tracks)
                        {
                            if (RadioUtils.CanPlayTrack(t, profileid, false, allowbanned) && !seen.Contains(t))
                            {
                                seen.Add(t);
                                yield return t;
                            }
                        }
                    }
                }
            }

            // next we actually check for a primary or filled in credit.
            foreach (LibraryAlbum album in library.Albums)
            {
                // The second pass walks all albums and their tracks, checking track-level credits
                // rather than album credits.
                if (album != null && album.HasReferences)
                {
                    foreach (LibraryTrack track in album.Tracks) 
                    {
                        if (RadioUtils.CanPlayTrack(track, profileid, false, allowbanned) && !seen.Contains(track))
                        {
                            foreach(var credit in track.Credits)
                            {
                                if (performers.Contains(credit.Performer))
                                {
                                    // Role names are matched as exact strings; any other role, or
                                    // a difference in case or spelling, does not count.
                                    if (credit.Role.Name == "Primary Artist" || credit.Role.Name == "Featured Artist" || credit.Role.Name == "Guest Artist")
                                    {
                                        seen.Add(track);
                                        yield return track;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
     }
}
