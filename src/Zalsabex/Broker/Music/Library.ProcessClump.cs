/*
 * Groups a run of tracks into one album record: it derives an album id from the clump, then
 * returns early when nothing about the clump has changed since the last pass. Otherwise it reads
 * each track's tags once and keeps them in lists aligned by index with the tracks. Album-wide
 * values come from majority votes and counts over those tags. Per-track numbering, titles and
 * credits go into each track's local metadata. Finally it stores the album, then the tracks,
 * flushes the database every hundredth clump and fills the caller's load map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using CreditType = Eldelin.Msg.Metadata.CreditType;
using MusicDb;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    public partial class Library
    {
        void _ProcessClump(IEnumerable<ClumpingTrack> etracks,
                                  string clump_scheme,
                                  Dictionary<long, TrackLiteData> tracks_to_load,
                                  ILookup<string, ClumpingAuxFile> auxfiles_by_dir,
                                  TrackNumberingStrategy? strategy = null,
                                  Sooid? servicealbumid = null)
        {
            const byte clump_album_type = 47;

            // The sequence is copied so it is enumerated once and can be indexed; tracks[i],
            // localtracks[i] and alltags[i] refer to the same track all through the method.
            var tracks = new List<ClumpingTrack>(etracks);
            if (tracks.Count == 0)
                return;

            // Only the first track's override is consulted; without one, the id is generated from
            // the whole track list, so the same set of tracks maps back to the same album.
            var clumpid = tracks[0].ClumpingData.ClumpIdOverride ?? LibraryUtils.GenerateClumpId(tracks);
            var albumsooid = new Sooid(clump_album_type, clumpid);
            // albumsooid is the key for the album in _db, while albumid is the TinySooid form
            // passed to GetAlbumById.
            var albumid = TinySooid.Get(albumsooid);

            // Make list of auxfileids in these clumps, in order.
            var auxfileids = new HashSet<ClumpingAuxFile>();
            foreach (var track in tracks)
            {
                // Tracks without a clumping directory add no aux files, and the hash set collapses
                // duplicates when several tracks share one directory. Indexing an ILookup with an
                // absent key yields an empty sequence rather than throwing.
                if (track.ClumpingData.ClumpingDirectory != null)
                {
                    auxfileids.AddAll(auxfiles_by_dir[track.ClumpingData.ClumpingDirectory]);
                }
            }
            var new_auxfileids = auxfileids.Select(x => x.AuxFileId).OrderBy(x => x).ToList();

            // Make list of auxfileids already on this album, in order.
            IList<long> old_auxfileids = Array.Empty<long>();
            // With no existing album, old_auxfileids stays empty, so any aux file in the clump
            // makes the two lists differ and forces reclumping.
            var old_album = this.GetAlbumById(albumid, true, false);
            if (old_album != null)
            {
                old_auxfileids = old_album.AuxFiles.Select(x => x.AuxFileId).OrderBy(x => x).ToList();
            }

            // When a sequence of tracks clumps, if
            //   * any track has ClumpingRequired set
            //   * any track belongs to another album
            //   * any track has ClumpingVersion 0
            //   * the AuxFileId lists don't match
            // ... then we need to redo the clumping from scratch.
            if (!tracks.Any(x => x.ClumpingRequired || x.ClumpingData.AlbumSooid != albumsooid || x.ClumpingVersion == 0) && new_auxfileids.SequenceEqual(old_auxfileids))
            {
                if (_trace)
                    Debug.WriteTrace("skipping clumping for {0}", clumpid);
                return;
            }

            // Information used in computing album metadata.
            var performers = new List<ClumpingPerformerKey>();
            // Each MajorityVote collects one candidate per track, and its Value is read once all
            // tracks have been seen; tracks with a null tag simply cast no vote.
            var albumkeys = new MajorityVote<ClumpingAlbumKey>();
            var productcodes = new MajorityVote<string>();
            var countries = new MajorityVote<string>();
            var catalognumbers = new MajorityVote<string>();
            // Release dates are not voted on: the first track in clump order that carries a date
            // sets it.
            var releasedate = NullDateValue.Empty;
            var originalreleasedate = NullDateValue.Empty;

            var genres = new HashSet<string>();
            var labels = new HashSet<string>();

            // User album tags are compared ignoring case, so "Live" and "live" count once; genres
            // and labels below use the default, case-sensitive comparer.
            var user_tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var localtracks = new List<LocalTrack>();
            var alltags = new List<MusicTags>();
            foreach (var track in tracks)
            {
                LocalTrack localtrack;
                // Every track in the clump must already exist in _db; a missing one aborts the
                // whole clump before anything is written.
                if (!_db.TryGetValue(track.ClumpingData.TrackSooid, out localtrack, true))
                    throw new InvalidOperationException();
                localtracks.Add(localtrack);

                MultiDictionary<string, string> tags;
                // A track with unreadable tags gets an empty tag set, so it falls through to the
                // defaults below (unknown performer, directory-derived title, track number 0).
                if (!_db.TryGetTags(track.ClumpingData.TrackSooid, out tags))
                {
                    Debug.WriteWarning("[music/library] track {0} has no readable tags; it clumps with none",
                                       track.ClumpingData.TrackSooid);
                    tags = new MultiDictionary<string, string>();
                }

                var tracktags = new MusicTags(tags, localtrack.ClumpingPath, this.Settings.MusicTagsSettings);
                alltags.Add(tracktags);
                // The tags are kept on the ClumpingTrack too, which makes them available to code
                // that receives the tracks later, such as the album version computation.
                track.Tags = tracktags;

                TrackOverlay trackoverlay;
                _db.TryGetValue(track.ClumpingData.TrackSooid, out trackoverlay, true);

                // These stamps are made on the in-memory LocalTrack and only reach storage through
                // PutTrack at the end of the method.
                localtrack.ClumpingVersion = ClumpingVersion;
                localtrack.AlbumId = new Sooid(clump_album_type, clumpid);

                // Album-wide metadata gathering.
                var performer = tracktags.AlbumArtist;
                // Performer fallback chain: AlbumArtist, then the album performers joined, then
                // the unknown string. For example, no AlbumArtist and performers ["A", "B"] give
                // "A / B".
                if (performer == null && tracktags.AlbumPerformers.Count > 0)
                    performer = string.Join(" / ", tracktags.AlbumPerformers);
                if (performer == null)
                    performer = UnknownPerformerString;

                var title = track.ClumpingData.AlbumTitle;
                bool isreal = true;
                if (title == null)
                {
                    if (track.ClumpingData.ClumpingDirectory != null)
                    {
                        var dirparts = track.ClumpingData.ClumpingDirectory.Split(_directory_separators);
                        // The title is built from the last two path segments:
                        // "Music/Artist/Record" yields "Artist - Record", while a single segment
                        // "Record" is used as is.
                        title = dirparts.Length > 1 ? string.Format("{0} - {1}", dirparts[dirparts.Length - 2], dirparts[dirparts.Length - 1]) : dirparts[dirparts.Length - 1];
                    }
                    // A directory-derived title is still marked not real, so it can lose a
                    // majority vote to a tagged title only if fewer tracks carry the tagged key.
                    isreal = false;
                }
                if (title == null)
                {
                    title = UnknownAlbumString;
                    isreal = false;
                }

                var albumperformerinfo = new ClumpingPerformerKey(performer);
                var albumkey = new ClumpingAlbumKey(albumperformerinfo, title, isreal);
                // Each listed album performer is counted on its own, so two performers on ten
                // tracks count ten each rather than one joined name counting ten.
                if (tracktags.AlbumPerformers.Count > 0)
                    performers.AddRange(tracktags.AlbumPerformers.Select(x => new ClumpingPerformerKey(x)));
                else
                    performers.Add(albumperformerinfo);
                albumkeys.Add(albumkey);

                if (tracktags.ProductCode != null)
                    productcodes.Add(tracktags.ProductCode);
                if (tracktags.Country != null)
                    countries.Add(tracktags.Country);
                if (tracktags.CatalogNumber != null)
                    catalognumbers.Add(tracktags.CatalogNumber);
            }

            // Work out who to call the performer, and playback order.
            var performerlist = performers.Aggregate(new Dictionary<ClumpingPerformerKey, int>(),
                                                     (map, o) =>
                                                     {
                                                         if (!map.ContainsKey(o))
                                                             map[o] = 0;
                                                         ++map[o];
                                                         return map;
                                                     })
                                          .OrderBy(kvp => kvp.Key.Name)
                                          .OrderByDescending(kvp => kvp.Value)
                                          .Select(kvp => kvp.Key)
                                          .ToList();

            bool performer_real = true;
            var performer_ids = new List<Sooid>();

            string performer_name;
            // Up to four distinct performers are named and each gets an id; with counts A=5, B=3,
            // C=3 the name is "A / B / C". Five or more collapse to the various-artists string
            // with a single id.
            if (performerlist.Count <= 4)
            {
                if (performerlist.Count == 1)
                    performer_name = performerlist.First().Name;
                else
                    performer_name = string.Join(" / ", performerlist.Select(x => x.Name));

                foreach (var o in performerlist)
                    performer_ids.Add(_GetPerformerId(o));
            }
            else
            {
                performer_name = VariousArtistsString;
                performer_ids.Add(_GetPerformerId(new ClumpingPerformerKey(VariousArtistsString)));
            }

            // Blank names, and the unknown string itself, both mark the performer as not real, so
            // later code can tell a placeholder from a tagged name.
            if (string.IsNullOrWhiteSpace(performer_name))
            {
                performer_name = UnknownPerformerString;
                performer_real = false;
            }
            else if (performer_name == UnknownPerformerString)
            {
                performer_real = false;
            }

            // See if we should consider the media/tracknumbers as probably OK
            bool no_medianumber_tag_present = true;
            bool no_tracknumber_tag_present = true;

            // Both flags are computed only for this strategy; for the others they stay true and
            // are never read.
            if (strategy == TrackNumberingStrategy.BestEffortSingleDirectory)
            {
                for (int i = 0; i < tracks.Count; i++)
                {
                    var tags = alltags[i];

                    if (tags.MediaNumberFromFilename == null)
                        no_medianumber_tag_present = false;

                    if (tags.TrackNumberFromFilename == null)
                        no_tracknumber_tag_present = false;
                }
            }

            bool? user_is_primaryversion = null;
            // Bootleg starts at false, so the album reports false rather than null unless some
            // track says true; primary version stays null unless some track sets it.
            bool? user_is_bootleg = false;

            var albumids = new MajorityVote<Sooid>();

            for (int i = 0; i < tracks.Count; i++)
            {
                var track = tracks[i];
                var localtrack = localtracks[i];
                var tags = alltags[i];

                if (tags.IsPrimaryVersion == true)
                    user_is_primaryversion = true;
                if (!releasedate.HasValue && tags.ReleaseDate.HasValue)
                    releasedate = tags.ReleaseDate;
                if (!originalreleasedate.HasValue && tags.OriginalReleaseDate.HasValue)
                    originalreleasedate = tags.OriginalReleaseDate;

                user_tags.AddAll(tags.ZalsabexAlbumTags.Select(x => x.Trim()));

                int medianum;
                int tracknum;

                // A null strategy behaves like BestEffort. In every branch a missing media number
                // becomes 1 and a missing track number becomes 0.
                var strategyused = strategy ?? TrackNumberingStrategy.BestEffort;
                switch (strategyused)
                {
                    case TrackNumberingStrategy.TrackAndMediaNumberFromTags:
                        medianum = tags.MediaNumber ?? 1;
                        tracknum = tags.TrackNumber ?? 0;
                        break;
                    case TrackNumberingStrategy.TrackNumberOnlyFromTags:
                        medianum = 1;
                        tracknum = tags.TrackNumber ?? 0;
                        break;
                    case TrackNumberingStrategy.TrackAndMediaNumberFromFilename:
                        medianum = tags.MediaNumberFromFilename ?? 1;
                        tracknum = tags.TrackNumberFromFilename ?? 0;
                        break;
                    case TrackNumberingStrategy.TrackNumberOnlyFromFilename:
                        medianum = 1;
                        // The track number parsed from the filename is used here. A name whose
                        // parser gives 1 and 07 therefore becomes track 7.
                        tracknum = tags.TrackNumberFromFilename ?? 0;
                        break;
                    case TrackNumberingStrategy.BestEffort:
                        // Tags win over filenames here. For example, tag track 3 and filename
                        // track 5 give track 3, while no tag and filename 5 give 5.
                        medianum = tags.MediaNumber ?? tags.MediaNumberFromFilename ?? 1;
                        tracknum = tags.TrackNumber ?? tags.TrackNumberFromFilename ?? 0;
                        break;
                    case TrackNumberingStrategy.BestEffortSingleDirectory:

                        // When every filename carries both numbers, the filenames win over the
                        // tags for both values.
                        if ( no_medianumber_tag_present && no_tracknumber_tag_present)
                        {
                            medianum = tags.MediaNumberFromFilename ?? tags.MediaNumber ?? 1;
                            tracknum = tags.TrackNumberFromFilename ?? tags.TrackNumber ?? 0;
                        }
                        else if (no_medianumber_tag_present)
                        {
                            // Only the media number is taken from the filename; the track number
                            // still prefers the tag.
                            medianum = tags.MediaNumberFromFilename ?? 1;
                            tracknum = tags.TrackNumber ?? tags.TrackNumberFromFilename ?? 0;
                        }
                        else
                        {
                            medianum = tags.MediaNumber ?? 1;
                            tracknum = tags.TrackNumber ?? tags.TrackNumberFromFilename ?? 0;
                        }

                        break;
                    default:
                        throw new InvalidOperationException();
                }

                var tagtitle_real = false;
                string tagtitle;
                if (tags.Title != null)
                {
                    tagtitle = tags.Title;
                    tagtitle_real = true;
                }
                else
                {
                    // The fallback title uses the raw tag track number, not tracknum computed
                    // above, so a track numbered only from its filename gets its filename as title
                    // instead.
                    if (tags.TrackNumber != null) // just ignore media number
                        tagtitle = "Track " + tags.TrackNumber;
                    else if (track.ClumpingData.ClumpingFileNameWithoutExtension != null)
                        tagtitle = track.ClumpingData.ClumpingFileNameWithoutExtension;
                    else
                        tagtitle = "Unknown Track";
                }

                var credits = new List<Eldelin.Msg.Metadata.Credit>();

                // Each tag list below becomes one credit per name with a fixed role and type;
                // lyricists, librettists, arrangers, authors and writers are all typed as
                // composers.
                foreach (var track_performer in tags.Performers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(track_performer), Role = "Primary Artist", Type = CreditType.Performer });
                }

                foreach (var featuring in tags.Featuring)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(featuring), Role = "Featured Artist", Type = CreditType.Performer });
                }

                foreach (var composer in tags.Composers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(composer), Role = "Composer", Type = CreditType.Composer });
                }

                foreach (var soloist in tags.Soloists)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(soloist), Role = "Soloist", Type = CreditType.Performer });
                }

                foreach (var conductor in tags.Conductors)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(conductor), Role = "Conductor", Type = CreditType.Conductor });
                }

                foreach (var producer in tags.Producers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(producer), Role = "Producer", Type = CreditType.Producer });
                }

                foreach (var lyricist in tags.Lyricists)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(lyricist), Role = "Lyricist", Type = CreditType.Composer });
                }

                foreach (var librettist in tags.Librettists)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(librettist), Role = "Librettist", Type = CreditType.Composer });
                }

                foreach (var vocalist in tags.Vocalists)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(vocalist), Role = "Vocals", Type = CreditType.Performer });
                }

                foreach (var remixer in tags.RemixedBy)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(remixer), Role = "Remixing", Type = CreditType.Producer });
                }

                foreach (var dj in tags.DjMixers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(dj), Role = "DJ", Type = CreditType.Performer });
                }

                foreach (var engineer in tags.Mixers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(engineer), Role = "Mixing", Type = CreditType.Producer });
                }

                foreach (var engineer in tags.Engineers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(engineer), Role = "Engineer", Type = CreditType.Producer });
                }

                foreach (var arranger in tags.Arrangers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(arranger), Role = "Arranger", Type = CreditType.Composer });
                }

                foreach (var o in tags.Ensembles)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(o), Role = "Ensemble", Type = CreditType.Ensemble });
                }

                foreach (var o in tags.Orchestras)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(o), Role = "Orchestra", Type = CreditType.Ensemble });
                }

                foreach (var o in tags.Authors)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(o), Role = "Author", Type = CreditType.Composer });
                }

                foreach (var o in tags.Writers)
                {
                    credits.Add(new Eldelin.Msg.Metadata.Credit { PerformerId = _GetPerformerId(o), Role = "Writer", Type = CreditType.Composer });
                }

                foreach (var tuple in tags.Personnel)
                {
                    // One personnel entry can expand into several roles, each producing its own
                    // credit for the same performer.
                    foreach (var role in CreditRoleHelper.GetCreditRoles(tuple.Item2))
                    {
                        var zalsabex_credit_role = CreditRoleHelper.ToMETAMSG(role.Type);

                        // Roles without a known credit type are skipped.
                        if (zalsabex_credit_role != CreditType.Unknown)
                        {
                            credits.Add(new Eldelin.Msg.Metadata.Credit {PerformerId = _GetPerformerId(tuple.Item1), Role = role.Name, Type = zalsabex_credit_role});
                        }
                    }
                }

                // Map the track data into a TrackData object and into the album
                var trackmeta = new LocalTrackMetadata
                                {
                                    Title = tagtitle,
                                    IsTitleReal = tagtitle_real,

                                    MediaNumber = medianum,
                                    TrackNumber = tracknum,

                                    Credits = credits,
                                    MQASampleRate = tags.MQASampleRate,

                                    WorkTag = tags.Work,
                                    PartTag = tags.Part,
                                    SectionTag = tags.Section,
                                    WorkIdTag = tags.WorkId,
                                    ImportDateTag = tags.ImportDate != null ? Eldelin.Msg.Common.DateTime.FromUtcDateTime(tags.ImportDate.Value) : null,

                                    ReplayGainData = _GetReplayGainData(tags),

                                    PerformanceLocation = tags.PerformanceLocation,
                                    PerformanceStartDate = tags.PerformanceStartDate.HasValue ? tags.PerformanceStartDate.ToMessage() : tags.PerformanceDate.ToMessage(),
                                    PerformanceEndDate = tags.PerformanceEndDate.HasValue ? tags.PerformanceEndDate.ToMessage() : tags.PerformanceDate.ToMessage(),
                                    IsLive = tags.IsLive,
                                    Lyrics = tags.Lyrics,
                                    LRC = tags.SyncedLyrics,
                                    UserTags = tags.ZalsabexTrackTags.Select(x => x.Trim()).ToList(),

                                    AlbumTitleTag = tags.Album,
                                    DiscSubtitleTag = tags.DiscSubtitle,
                                    ReleaseDateTag = tags.OriginalReleaseDate.HasValue ? tags.OriginalReleaseDate.ToMessage() : tags.ReleaseDate.ToMessage()
                                };

                // The metadata replaces any previous value on the track and is saved later by
                // PutTrack.
                localtrack.LocalMetadata = trackmeta;

                if (tags.IsBootleg == true)
                    user_is_bootleg = true;

                // Blank genre and label entries are dropped before being merged into the
                // album-wide sets.
                genres.AddAll(tags.Genres.Where(x => !string.IsNullOrWhiteSpace(x)));
                labels.AddAll(tags.Labels.Where(x => !string.IsNullOrWhiteSpace(x)));

                // Only tracks that carry a metadata album id vote; if none do, the album's
                // MetadataAlbumId is cleared below.
                if (track.ClumpingData.MetadataAlbumSooid != null)
                    albumids.Add(track.ClumpingData.MetadataAlbumSooid.Value);
            }

            // The trace dump runs after LocalMetadata is assigned, so the "(REAL)" lines show the
            // numbers chosen by the strategy next to the raw tag and filename values.
            if (_trace)
            {
                Debug.WriteDebug("[clumping] Processing \"{0}\" album ({1})", clump_scheme, new Sooid(clump_album_type, clumpid));
                var trackno = 0;
                foreach (var track in localtracks)
                {
                    var tags = alltags[trackno++];
                    Debug.WriteDebug("[clumping]   {0} {1}",
                                     track.TrackId,
                                     track.ClumpingPath ?? (track.ServiceId ?? Sooid.Empty).ToString());
                    if (track.Title != null)
                        Debug.WriteDebug("[clumping]      Title:                   '{0}'", track.Title);
                    if (track.AlbumTitle != null)
                        Debug.WriteDebug("[clumping]      AlbumTitle:              '{0}'", track.AlbumTitle);
                    if (track.AlbumMainPerformer != null)
                        Debug.WriteDebug("[clumping]      AlbumMainPerformer:      '{0}'", track.AlbumMainPerformer);
                    if (track.TrackMainPerformer != null)
                        Debug.WriteDebug("[clumping]      TrackMainPerformer:      '{0}'", track.TrackMainPerformer);
                    foreach (var p in track.TrackPerformers)
                        Debug.WriteDebug("[clumping]      TrackPerformer:          '{0}'", p);
                    foreach (var p in track.TrackComposers)
                        Debug.WriteDebug("[clumping]      TrackComposer:           '{0}'", p);
                    if (tags.TrackNumber != null)
                        Debug.WriteDebug("[clumping]      TrackNumber:             '{0}'", tags.TrackNumber);
                    if (tags.MediaNumber != null)
                        Debug.WriteDebug("[clumping]      MediaNumber:             '{0}'", tags.MediaNumber);
                    if (tags.TrackNumberFromFilename != null)
                        Debug.WriteDebug("[clumping]      TrackNumberFromFilename: '{0}'", tags.TrackNumberFromFilename);
                    if (tags.MediaNumberFromFilename != null)
                        Debug.WriteDebug("[clumping]      MediaNumberFromFilename: '{0}'", tags.MediaNumberFromFilename);
                    if (track.AlbumServiceId != null)
                        Debug.WriteDebug("[clumping]      AlbumServiceId:          '{0}'", track.AlbumServiceId);
                    if (track.ServiceId != null)
                        Debug.WriteDebug("[clumping]      ServiceId:               '{0}'", track.ServiceId);
                    if (track.LocalMetadata.TrackNumber != null)
                        Debug.WriteDebug("[clumping]      TrackNumber (REAL):      '{0}'", track.LocalMetadata.TrackNumber);
                    if (track.LocalMetadata.MediaNumber != null)
                        Debug.WriteDebug("[clumping]      MediaNumber (REAL):      '{0}'", track.LocalMetadata.MediaNumber);
                }
            }

            LocalAlbum album;
            // An existing album is edited through the object returned by Clone, and a new one gets
            // the current UTC time in ticks as its Timestamp.
            if (_db.TryGetValue(albumsooid, out album, true))
            {
                if (_trace)
                    Debug.WriteDebug("[clumping] using existing album {0} for clump_id {1}", album.AlbumId, clumpid);
                album = (LocalAlbum)album.Clone();
            }
            else
            {
                album = new LocalAlbum
                {
                    AlbumId = albumsooid,
                    Timestamp = Zalsabex.RealTime.UtcNow.Ticks,
                };
                if (_trace)
                    Debug.WriteDebug("[clumping] creating new album {0} for clump_id {1}", album.AlbumId, clumpid);
            }

            // The fallback key is used only when the vote yields no value; it has a null
            // performer, the unknown-album title and is not real.
            var chosen_albumkey = albumkeys.Value ?? new ClumpingAlbumKey((string)null, UnknownAlbumString, false);

            if (_trace)
            {
                foreach (var auxfile in auxfileids)
                {
                    Debug.WriteDebug("[clumping]     adding auxfile {0} to album", auxfile.ClumpingPath);
                }
            }

            // When the service album id's type reports IsServiceMedia, the album's version is
            // cleared instead of being computed from the tracks.
            var is_lrc = servicealbumid != null && servicealbumid.Value.Type.IsServiceMedia();

            // The stored aux file list keeps the hash set's enumeration order, not the sorted
            // order used for the comparison above.
            album.AuxFileIds = auxfileids.Select(x => TinySooid.Get(x.AuxFileId)).ToList();
            if (is_lrc)
            {
                album.Version = null;
            }
            else
            {
                album.Version = AlbumVersionMunge.GetAlbumVersion(tracks, this.Settings.AlbumVersionMungeSettings);
            }

            // This runs after every track has its LocalMetadata and before the tracks are saved,
            // so its effect on the tracks is what gets stored.
            _SuppressUniformTrackTags(localtracks);
            // Voted fields (product code, country, catalog number) come from MajorityVote.Value,
            // while genres, labels and user tags are the union over all tracks.
            album.LocalMetadata = new LocalAlbumMetadata()
                    {
                        Title = chosen_albumkey.Title,
                        IsTitleReal = chosen_albumkey.IsTitleReal,
                        MainPerformerIds = performer_ids,

                        PerformedBy = performer_name,
                        IsPerformedByReal = performer_real,

                        Date = releasedate.ToMessage(),
                        OriginalReleaseDate = originalreleasedate.ToMessage(),

                        ProductCode = productcodes.Value,
                        Labels = labels.ToList(),
                        Country = countries.Value,
                        CatalogNumber = catalognumbers.Value,

                        Genres = genres.ToArray(),

                        IsPrimaryVersion = user_is_primaryversion,
                        ServiceId = servicealbumid,

                        IsBootleg = user_is_bootleg,

                        UserTags = user_tags.ToList(),
                    };


            if (albumids.Count > 0)
                album.MetadataAlbumId = albumids.Value;
            else
                album.MetadataAlbumId = null;

            // The album is stored before its tracks, whose AlbumId already points at albumsooid.
            UpdateAlbum(album);

            foreach (var track in localtracks)
            {
                // Saving the current clumping settings sequence with each track records which
                // settings the track was clumped under.
                track.ClumpingSettingsSeq = _settings.ClumpingSettingsSeq;

                // Save Track with the current ClumpId and settings sequence
                _db.PutTrack(track);
            }

            // _clump_count persists across calls, so the flush happens on every hundredth clump
            // processed rather than once per call.
            if (++_clump_count % 100 == 0)
                _db.Flush();

            // Lite data is read back after PutTrack so the caller sees the freshly stored values;
            // an existing entry for the same track id is overwritten.
            foreach (var track in tracks)
            {
                TrackLiteData t;
                if (_db.TryGetValue(track.TrackId, out t))
                {
                    tracks_to_load[track.TrackId] = t;
                }
            }

            // Memory is released last, after the tags attached to the tracks have been used for
            // numbering, credits and the album version.
            foreach (var track in tracks)
                track.ReleaseMemory();
        }
    }
}
