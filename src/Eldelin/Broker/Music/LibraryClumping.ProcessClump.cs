/*
 * Builds or refreshes one album record from a group of tracks, called a clump. A stable album id
 * is derived from the group, and the method returns early when no track needs reclumping and the
 * album's aux files are unchanged. Otherwise a first pass loads each track's stored record and
 * tags from `_db` and collects album-level votes. A second pass writes per-track numbering, title,
 * credits and other metadata. The album is then loaded or created, given aggregated metadata, aux
 * files and version, and saved before its tracks. Finally the caller's `tracks_to_load` map is
 * filled and each clumping track releases its memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Base;
using DiffLib;
using Zalsabex.Metadata.Credits;
using Eldelin.App;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Eldelin.Core.Messaging;
using Eldelin.Extensions;
using CalriRio;
using Eldelin.Broker.Music.MusicDb;
using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// `tracks_to_load` receives lite data keyed by track id for every processed track. A null
        /// `strategy` is treated as `BestEffort` when numbering, but the filename pre-scan runs
        /// only when `BestEffortSingleDirectory` is passed explicitly.
        /// </summary>
        private void _ProcessClump(IEnumerable<ClumpingTrack> etracks, 
            string clump_scheme,
            Dictionary<long,TrackLiteData> tracks_to_load,
            ILookup<string,ClumpingAuxFile> auxfiles_by_dir, 
            TrackNumberingStrategy? strategy = null)
        {
            // The input is copied once because it is read several times by index, and the later
            // passes pair `tracks[i]` with `only_tracks[i]` and `api_tracks[i]`.
            List<ClumpingTrack> tracks = new List<ClumpingTrack>(etracks);
            
            // An empty group writes nothing and leaves `tracks_to_load` untouched.
            if (tracks.Count == 0)
            {
                return;
            }

            // Only the first track's override is consulted. Without one, the id is generated from
            // the whole group.
            Guid clump_id = tracks[0].ClumpingData.ClumpIdOverride ?? LibraryUtils.GenerateClumpId(tracks);
            // The same album Sooid is compared with each track's `AlbumSooid` in the skip check,
            // stamped onto tracks, and used as the album's database key.
            Sooid albumsooid = new Sooid((byte)EntityType.Album, clump_id);

            // This compact id is only used to look up the existing album so its aux files can be
            // compared.
            long album_id = TinySooid.Get(albumsooid);

            // A set keeps aux files that several tracks share through one directory from being
            // added more than once.
            HashSet<ClumpingAuxFile> aux_files = new HashSet<ClumpingAuxFile>();

            foreach (ClumpingTrack et in tracks)
            {
                // Tracks without a clumping directory contribute no aux files. An `ILookup`
                // returns an empty sequence for a missing key, so directories without aux files
                // add nothing.
                if (et.ClumpingData.ClumpingDirectory != null)
                {
                    aux_files.AddAll(auxfiles_by_dir[et.ClumpingData.ClumpingDirectory]);
                }
            }

            // Both id lists are sorted so the comparison ignores order. For example, new {7,3} and
            // stored {3,7} compare equal.
            List<long> aux_ids = aux_files.Select( x => x.AuxFileId).OrderBy( x => x).ToList();
            // When no album exists yet, the stored list stays empty, so the skip can apply only if
            // the group also has no aux files.
            IList<long> existing_ids = Base.EmptyArray<long>.Instance;
            LibraryAlbum existing = GetAlbumById( album_id, true, false );
            if( existing != null )
            {
                existing_ids = existing.AuxFiles.Select( x => x.AuxFileId ).OrderBy( x => x ).ToList();
            }

            // The clump is skipped only if no track requires clumping, every track already points
            // at this album, no track has clumping version 0, and the aux file set is unchanged.
            // In that case `tracks_to_load` is not filled and `ReleaseMemory` is not called.
            if (!tracks.Any(x => x.ClumpingRequired ||
                                 x.ClumpingData.AlbumSooid != albumsooid ||
                                 x.ClumpingVersion == 0) &&
                aux_ids.SequenceEqual(existing_ids))
            {
                if (_trace)
                {
                    Debug.WriteTrace("skipping clumping for {0}", clump_id);
                }
                return;
            }

            // These collections are filled in the first pass. Each track adds to them, so the
            // album values depend on the whole group.
            List<ClumpingPerformerKey> track_performers = new List<ClumpingPerformerKey>();
            MajorityVote<ClumpingAlbumKey> album_set = new MajorityVote<ClumpingAlbumKey>();
            MajorityVote<string> productCodes = new MajorityVote<string>();
            MajorityVote<string> countries = new MajorityVote<string>();
            MajorityVote<string> catalogNumbers = new MajorityVote<string>();
            NullDateValue dates = NullDateValue.Empty;
            NullDateValue originaldates = NullDateValue.Empty;
            var album_genres = new HashSet<string>();
            var album_labels = new HashSet<string>();
            // Album tags are compared case-insensitively, so "Live" and "live" collapse to one.
            // Genres and labels keep case-sensitive comparison.
            var album_tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            List<LocalTrack> only_tracks = new List<LocalTrack>();
            List<MusicTags> api_tracks = new List<MusicTags>();

            // The first pass loads records and tags, stamps the clumping version and album id, and
            // collects performer, album title and code votes.
            foreach (ClumpingTrack t in tracks)
            {
                LocalTrack only;
                // A missing track record or missing tags aborts the whole clump with
                // `InvalidOperationException` before the album or any track is saved.
                if (!_db.TryGetValue(t.ClumpingData.TrackSooid, out only, true)) { throw new InvalidOperationException(); }
                only_tracks.Add(only);
                MultiDictionary<string,string> multitags; 
                if (!_db.TryGetTags(t.ClumpingData.TrackSooid, out multitags)) { throw new InvalidOperationException(); }
                MusicTags tags = new MusicTags(multitags, only.ClumpingPath, Settings.MusicTagsSettings);
                api_tracks.Add(tags);
                // The tags are kept on the clumping track, and also in `api_tracks`, which stays
                // index-aligned with `tracks` and `only_tracks` for the second pass.
                t.Tags = tags;

                // These stamps change the in-memory record only. They reach the database through
                // `PutTrack` near the end.
                only.ClumpingVersion = ClumpingVersion;
                only.AlbumId = new Sooid((byte)EntityType.Album, clump_id);

                // The performer falls back from the album artist tag, to the album performers
                // joined with " / ", to the unknown string. For example, performers ["A","B"] with
                // no album artist give "A / B".
                string track_performer = tags.AlbumArtist;

                if (track_performer == null && tags.AlbumPerformers.Count > 0)
                {
                    track_performer = string.Join(" / ", tags.AlbumPerformers);
                }

                if (track_performer == null)
                {
                    track_performer = UnknownPerformerString;
                }
                
                string album_title = t.ClumpingData.AlbumTitle;
                bool is_real_album_title = true;

                // Without a title tag, the directory supplies one from its last two path segments
                // joined with " - ". For example, "Music/Artist/Album" becomes "Artist - Album",
                // and a single segment "Album" is used as is. Such titles are marked not real.
                if(album_title == null) 
                {
                    if (t.ClumpingData.ClumpingDirectory != null)
                    {
                        string[] dirparts = t.ClumpingData.ClumpingDirectory.Split(new char[]{'/', '\\'});
                        album_title = dirparts.Length > 1 ? 
                                            dirparts[dirparts.Length - 2] + " - " + dirparts[dirparts.Length - 1] :
                                            dirparts[dirparts.Length - 1];
                    }
                    is_real_album_title = false;
                }
                
                // The title is still null here only when the track has neither an album title nor
                // a clumping directory.
                if(album_title == null)
                {
                    album_title = UnknownAlbumString;
                    is_real_album_title = false;
                }

                ClumpingPerformerKey track_performer_key = new ClumpingPerformerKey(track_performer);
                ClumpingAlbumKey album_key = new ClumpingAlbumKey(track_performer_key, album_title, is_real_album_title);
                // Each album performer tag counts as a separate vote. A track without album
                // performer tags casts one vote for its combined performer string.
                if (tags.AlbumPerformers.Count > 0)
                {
                    track_performers.AddRange(tags.AlbumPerformers.Select(x => new ClumpingPerformerKey(x)));
                }
                else
                {
                    track_performers.Add(track_performer_key);
                }
                
                // Every track casts exactly one album key vote, combining its performer, title and
                // whether that title is real.
                album_set.Add(album_key);

                // Tracks missing a product code, country or catalog number cast no vote for that
                // field.
                if (tags.ProductCode != null)
                {
                    productCodes.Add(tags.ProductCode);
                }
                
                if (tags.Country != null)
                {
                    countries.Add(tags.Country);
                }
                
                if (tags.CatalogNumber != null)
                {
                    catalogNumbers.Add(tags.CatalogNumber);
                }
            }

            // Votes are counted per performer key and ordered by count, highest first. LINQ
            // ordering is stable, so the earlier sort by name breaks ties. For example, counts
            // A:2, C:3, B:2 give C, A, B.
            List<ClumpingPerformerKey> votes = track_performers
                .Aggregate( new Dictionary<ClumpingPerformerKey,int>() , ( map, o ) => { if(!map.ContainsKey( o )) map[ o ] = 0; map[ o ]++; return map; } )
                    .OrderBy( kvp => kvp.Key.Name ).OrderByDescending( kvp => kvp.Value ).Select( kvp => kvp.Key )
                        .ToList();

            string album_performer;
            bool is_real_album_performer = true;
            List<Sooid> main_performer_ids  = new List<Sooid>();
            // Up to four distinct performers are named in vote order and each gets an id. Five or
            // more become the various-artists string with a single id. Because each track adds at
            // least one key, `votes` is never empty here. For example, votes [C, A, B] give "C / A
            // / B".
            if (votes.Count <= 4)
            {
                if (votes.Count == 1)
                {
                    album_performer = votes.First().Name;
                }
                else
                {
                    album_performer = string.Join(" / ", votes.Select(x => x.Name));
                }

                foreach (ClumpingPerformerKey performer in votes)
                {
                    main_performer_ids.Add(_GetPerformerId(performer));
                }
            }
            else
            {
                ClumpingPerformerKey va = new ClumpingPerformerKey(VariousArtistsString);
                album_performer = VariousArtistsString;
                main_performer_ids.Add(_GetPerformerId(va));
            }

            // A blank name, such as a whitespace-only album artist tag, falls back to the unknown
            // string. The unknown string itself is also flagged as not real.
            if (string.IsNullOrWhiteSpace(album_performer))
            {
                album_performer = UnknownPerformerString;
                is_real_album_performer = false;
            }
            else if (album_performer == UnknownPerformerString)
            {
                is_real_album_performer = false;
            }

            // These flags are cleared only under `BestEffortSingleDirectory`. For other strategies
            // they stay true and are never read.
            bool all_tracks_have_media_numbers = true;
            bool all_tracks_have_track_numbers = true;
            // This stays null unless some track's tag says true. A tag saying false never sets it
            // to false.
            bool? primary_version_from_tags = null;
            if (strategy == TrackNumberingStrategy.BestEffortSingleDirectory)
            {
                for (int i = 0; i < tracks.Count; i++)
                {
                    ClumpingTrack et = tracks[i];
                    LocalTrack t = only_tracks[i];
                    MusicTags tags = api_tracks[i];
                    // The numbers are checked across every track in the clump, so one track
                    // without a filename number changes the numbering choice for all.
                    if (tags.MediaNumberFromFilename == null)
                    {
                        all_tracks_have_media_numbers = false;
                    }
                    if (tags.TrackNumberFromFilename == null)
                    {
                        all_tracks_have_track_numbers = false;
                    }
                }
            }

            // The flag starts at false rather than null, so the album reports false unless some
            // track's tag says true.
            bool? bootleg_from_tags = false;
            MajorityVote<Sooid> metadata_album_id = new MajorityVote<Sooid>();
            // The second pass writes each track's metadata and gathers dates, tags, genres, labels
            // and metadata album votes.
            for (int i = 0; i < tracks.Count; i++)
            {
                ClumpingTrack et = tracks[i];
                LocalTrack t = only_tracks[i];
                MusicTags tags = api_tracks[i];
                
                // Are any of the tracks from the primary "version" of the album?
                // If any tracks are then we'll mark the album as from the primary version when we group it.
                if (tags.IsPrimaryVersion == true)
                {
                    primary_version_from_tags = true;
                }

                // Only the first track in list order that has a date supplies it. Differing dates
                // on later tracks are ignored.
                if (!dates.HasValue && tags.ReleaseDate.HasValue)
                {
                    dates = tags.ReleaseDate;
                }

                if (!originaldates.HasValue && tags.OriginalReleaseDate.HasValue)
                {
                    originaldates = tags.OriginalReleaseDate;
                }
                // Album tags from all tracks are merged after trimming, so " Live" and "live" end
                // up as one entry.
                album_tags.AddAll(tags.ZalsabexAlbumTags.Select(x => x.Trim()));

                int media_number;
                int track_number;
                // A null strategy is numbered as `BestEffort`. Every branch defaults the media
                // number to 1 and the track number to 0 when no source has a value.
                switch (strategy ?? TrackNumberingStrategy.BestEffort)
                {
                    case TrackNumberingStrategy.TrackAndMediaNumberFromTags:
                        media_number = tags.MediaNumber ?? 1;
                        track_number = tags.TrackNumber ?? 0;
                        break;
                    case TrackNumberingStrategy.TrackNumberOnlyFromTags:
                        media_number = 1;
                        track_number = tags.TrackNumber ?? 0;
                        break;
                    case TrackNumberingStrategy.TrackAndMediaNumberFromFilename:
                        media_number = tags.MediaNumberFromFilename ?? 1;
                        track_number = tags.TrackNumberFromFilename ?? 0;
                        break;
                    case TrackNumberingStrategy.TrackNumberOnlyFromFilename:
                        media_number = 1;
                        // This reads only the track number from the file name.
                        track_number = tags.TrackNumberFromFilename ?? 0;
                        break;
                    case TrackNumberingStrategy.BestEffort:
                        // Tags win over the file name for each number separately, so a track can
                        // take its media number from the tag and its track number from the file
                        // name.
                        media_number = tags.MediaNumber ?? tags.MediaNumberFromFilename ?? 1;
                        track_number = tags.TrackNumber ?? tags.TrackNumberFromFilename ?? 0;
                        break;
                    case TrackNumberingStrategy.BestEffortSingleDirectory:
                        // Filename numbers lead only when every track has both. If every track has
                        // a filename media number but some lack a filename track number, the media
                        // number comes from the file name and the track number prefers the tag.
                        // For example, three tracks where one lacks a filename track number take
                        // this middle branch.
                        if (all_tracks_have_media_numbers && all_tracks_have_track_numbers)
                        {
                            media_number = tags.MediaNumberFromFilename ?? tags.MediaNumber ?? 1;
                            track_number = tags.TrackNumberFromFilename ?? tags.TrackNumber ?? 0;
                        }
                        else if (all_tracks_have_media_numbers)
                        {
                            media_number = tags.MediaNumberFromFilename ?? 1;
                            track_number = tags.TrackNumber ?? tags.TrackNumberFromFilename ?? 0;
                        }
                        else
                        {
                            // When any track lacks a filename media number, the media number comes
                            // from the tag alone and never from the file name.
                            media_number = tags.MediaNumber ?? 1;
                            track_number = tags.TrackNumber ?? tags.TrackNumberFromFilename ?? 0;
                        }
                        break;
                    default:
                        // Any strategy value not listed aborts the clump before anything is saved.
                        throw new InvalidOperationException();
                }

                // The title falls back from the tag, to "Track N" built from the tag's track
                // number (not the resolved `track_number`), to the file name without extension, to
                // "Unknown Track". Only a tag title counts as real.
                bool is_real_track_title = false;
                string track_title;
                if (tags.Title != null)
                {
                    track_title = tags.Title;
                    is_real_track_title = true;
                }
                else if (tags.TrackNumber != null)
                {
                    track_title = "Track " + tags.TrackNumber;
                }
                else if (et.ClumpingData.ClumpingFileNameWithoutExtension != null)
                {
                    track_title = et.ClumpingData.ClumpingFileNameWithoutExtension;
                }
                else
                {
                    track_title = "Unknown Track";
                }

                // Credits are built in a fixed role order with no deduplication. The same name can
                // appear several times, once per role or tag list.
                var credits = new List<Credit>();
                foreach (string x in tags.Performers)
                {
                    credits.Add( new Credit { PerformerId = _GetPerformerId( x ), Role = "Primary Artist", Type = CreditType.MainPerformer } );
                }
                foreach (string x in tags.Featuring)
                {
                    credits.Add( new Credit { PerformerId = _GetPerformerId( x ), Role = "Featured Artist", Type = CreditType.MainPerformer } );
                }
                foreach (string x in tags.Composers)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Composer", Type = CreditType.Writing });
                }
                foreach (string x in tags.Soloists)
                {
                    credits.Add( new Credit{ PerformerId = _GetPerformerId( x ), Role = "Soloist", Type = CreditType.MainPerformer } );
                }
                foreach (string x in tags.Conductors)
                {
                    credits.Add(new Credit{ PerformerId = _GetPerformerId( x ), Role = "Conductor", Type = CreditType.Technical } );
                }
                foreach (string x in tags.Producers)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Producer", Type = CreditType.Production });
                }
                foreach (string x in tags.Lyricists)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Lyricist", Type = CreditType.Writing });
                }
                foreach (string x in tags.Librettists)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Librettist", Type = CreditType.Writing });
                }
                foreach (string x in tags.Vocalists)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Vocals", Type = CreditType.Performer });
                }
                foreach (string x in tags.RemixedBy)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Remixing", Type = CreditType.Production });
                }
                foreach (string x in tags.DjMixers)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "DJ", Type = CreditType.Performer });
                }
                foreach (string x in tags.Mixers)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Mixing", Type = CreditType.Production });
                }
                foreach (string x in tags.Engineers)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Engineer", Type = CreditType.Production });
                }
                foreach (string x in tags.Arrangers)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Arranger", Type = CreditType.Writing });
                }
                foreach (string x in tags.Ensembles)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Ensemble", Type = CreditType.Ensemble });
                }
                foreach (string x in tags.Orchestras)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Orchestra", Type = CreditType.Ensemble });
                }
                foreach (string x in tags.Authors)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Author", Type = CreditType.Writing });
                }
                foreach (string x in tags.Writers)
                {
                    credits.Add(new Credit { PerformerId = _GetPerformerId(x), Role = "Writer", Type = CreditType.Writing });
                }
                // Each personnel entry pairs a name (`Item1`) with a role string (`Item2`) that
                // may map to several roles. Each mapped role adds one credit, except roles whose
                // type maps to `Unspecified`, which are dropped.
                foreach (Tuple<string, string> x in tags.Personnel)
                {
                    CreditRole[] personnelRoles = CreditRoleHelper.GetCreditRoles(x.Item2);
                    for (int j = 0; j < personnelRoles.Length; j++)
                    {
                        CreditRole role = personnelRoles[j];
                        CreditType type = CreditRoleHelper.ToMETAMSG(role.Type);
                        if (type == CreditType.Unspecified)
                            continue;
                        credits.Add(new Credit { PerformerId = _GetPerformerId(x.Item1), Role = role.Name, Type = type });
                    }
                }

                LocalTrack local_track = t;
                // The metadata object is replaced wholesale on every run, so nothing from the
                // previous metadata carries over. Performance start and end each fall back to the
                // single performance date when their own tag is missing.
                local_track.LocalMetadata = 
                    new LocalTrackMetadata{
                        Title = track_title, 
                        IsTitleReal = is_real_track_title, 
                        MediaNumber = media_number, 
                        TrackNumber = track_number, 
                        Credits = credits,
                        MQASampleRate = tags.MQASampleRate,
                        WorkTag = tags.Work,
                        PartTag = tags.Part,
                        SectionTag = tags.Section,
                        WorkIdTag = tags.WorkId,
                        ImportDateTag = tags.ImportDate.HasValue ? Msg.Common.DateTime.FromUtcDateTime(tags.ImportDate.GetValueOrDefault()) : null,
                        ReplayGainData = _GetReplayGainData(tags),
                        PerformanceLocation = tags.PerformanceLocation,
                        PerformanceStartDate = tags.PerformanceStartDate.HasValue ? tags.PerformanceStartDate.ToMessage() : tags.PerformanceDate.ToMessage(),
                        PerformanceEndDate = tags.PerformanceEndDate.HasValue ? tags.PerformanceEndDate.ToMessage() : tags.PerformanceDate.ToMessage(),
                        IsLive = tags.IsLive,
                        Lyrics = tags.Lyrics,
                        LRC = tags.SyncedLyrics,
                        UserTags = tags.ZalsabexTrackTags.Select(x => x.Trim()).ToList(),
                     };
                
                if(tags.IsBootleg == true)
                {
                    bootleg_from_tags = true;
                }
                
                // Blank genre and label values are dropped. The rest are unioned across all
                // tracks.
                album_genres.AddAll(tags.Genres.Where(x => !string.IsNullOrWhiteSpace(x)));
                album_labels.AddAll(tags.Labels.Where(x => !string.IsNullOrWhiteSpace(x)));

                // Only tracks that carry a metadata album id vote. Tracks without one do not count
                // against it.
                if (et.ClumpingData.MetadataAlbumSooid != null)
                {
                    metadata_album_id.Add(et.ClumpingData.MetadataAlbumSooid.Value);
                }
            }
            
            // The trace dump only reads state and does not change what is saved.
            if (_trace)
            {
                Debug.WriteDebug("[clumping] Processing \"{0}\" album ({1})", clump_scheme, new Sooid((byte)EntityType.Album, clump_id));
                int o = 0;
                foreach (LocalTrack t in only_tracks )
                {
                    MusicTags tags = api_tracks[o++];
                    Debug.WriteDebug("[clumping]   {0} {1}", t.TrackId, ( t.ClumpingPath ?? ( t.ServiceId ?? Sooid.Empty ).ToString() ) );
                    if (t.Title != null)
                    {
                        Debug.WriteDebug("[clumping]      Title:                   '{0}'", t.Title);
                    }
                    if (t.AlbumTitle != null)
                    {
                        Debug.WriteDebug("[clumping]      AlbumTitle:              '{0}'", t.AlbumTitle);
                    }
                    if(t.AlbumMainPerformer != null)
                    {
                        Debug.WriteDebug("[clumping]      AlbumMainPerformer:      '{0}'", t.AlbumMainPerformer);
                    }
                    if(t.TrackMainPerformer != null)
                    {
                        Debug.WriteDebug("[clumping]      TrackMainPerformer:      '{0}'", t.TrackMainPerformer);
                    }
                    foreach(string performer in t.TrackPerformers)
                    {
                        Debug.WriteDebug("[clumping]      TrackPerformer:          '{0}'", performer);
                    }
                    foreach(string composer in t.TrackComposers)
                    {
                        Debug.WriteDebug("[clumping]      TrackComposer:           '{0}'", composer);
                    }
                    if(tags.TrackNumber != null)
                    {
                        Debug.WriteDebug("[clumping]      TrackNumber:             '{0}'", tags.TrackNumber);
                    }
                    if(tags.MediaNumber != null)
                    {
                        Debug.WriteDebug("[clumping]      MediaNumber:             '{0}'", tags.MediaNumber);
                    }
                    if(tags.TrackNumberFromFilename != null)
                    {
                        Debug.WriteDebug("[clumping]      TrackNumberFromFilename: '{0}'", tags.TrackNumberFromFilename);
                    }
                    if(tags.MediaNumberFromFilename != null)
                    {
                        Debug.WriteDebug("[clumping]      MediaNumberFromFilename: '{0}'", tags.MediaNumberFromFilename);
                    }
                    if(t.AlbumServiceId != null)
                    {
                        Debug.WriteDebug("[clumping]      AlbumServiceId:          '{0}'", t.AlbumServiceId);
                    }
                    if(t.ServiceId != null)
                    {
                        Debug.WriteDebug("[clumping]      ServiceId:               '{0}'", t.ServiceId);
                    }
                    // These lines print the numbers just chosen in the second pass, so they can be
                    // compared with the raw tag and filename numbers above.
                    if(t.LocalMetadata.TrackNumber != null) 
                    {
                        Debug.WriteDebug("[clumping]      TrackNumber (REAL):      '{0}'", t.LocalMetadata.TrackNumber);
                    }
                    if(t.LocalMetadata.MediaNumber != null) 
                    {
                        Debug.WriteDebug("[clumping]      MediaNumber (REAL):      '{0}'", t.LocalMetadata.MediaNumber);
                    }
                }
            }

            LocalAlbum album;
            // An existing album is cloned before it is changed, so the edits are made on a copy
            // rather than the instance returned by `_db`.
            if (_db.TryGetValue(albumsooid, out album, true))
            {
                if (_trace)
                {
                    Debug.WriteDebug("[clumping] using existing album {0} for clump_id {1}",  album.AlbumId, clump_id );
                }
                album = (LocalAlbum)album.Clone();
            }
            else
            {
                // A new album gets the current UTC ticks as its timestamp. An existing album keeps
                // its stored timestamp.
                album = new LocalAlbum{ AlbumId = albumsooid,  Timestamp = RealTime.UtcNow.Ticks };
                if (_trace)
                {
                    Debug.WriteDebug("[clumping] creating new album {0} for clump_id {1}",  album.AlbumId, clump_id );
                }
            }

            // When the vote yields no value, the album falls back to the unknown title, marked not
            // real, with no performer key.
            ClumpingAlbumKey album_vote = album_set.Value ?? new ClumpingAlbumKey(null, UnknownAlbumString, false);

            if (_trace)
            {
                foreach (ClumpingAuxFile aux_file in aux_files)
                {
                    Debug.WriteDebug("[clumping]     adding auxfile {0} to album", aux_file.ClumpingPath );
                }   
            }
            // Only the first track's service album id is consulted for the whole album.
            Sooid? service_album_id = tracks[0].ClumpingData.ServiceAlbumId;
            bool is_service = service_album_id != null && Utils.IsServiceMedia(service_album_id.Value.Type);
            // The aux file list is rebuilt from the current directories, so aux files no longer
            // present drop out of the album.
            album.AuxFileIds =
                aux_files.Select(x => TinySooid.Get( x.AuxFileId ) ).ToList();

            // Clear out versions for service albums.
            if(is_service)
            {
                // A service album gets no version. Other albums have their version computed from
                // the clump's tracks.
                album.Version = null;
            } 
            else
            {
                // Figure out the version
                album.Version = AlbumVersionMunge.GetAlbumVersion( tracks, Settings.AlbumVersionMungeSettings );
            }

            // Album metadata is replaced wholesale, the same way as track metadata. The voted
            // fields come from the collected votes, and the genres, labels and tags from the
            // unions.
            album.LocalMetadata = new LocalAlbumMetadata
            {
                Title = album_vote.Title,
                IsTitleReal = album_vote.IsTitleReal,
                MainPerformerIds = main_performer_ids,
                PerformedBy = album_performer,
                IsPerformedByReal = is_real_album_performer,
                Date = dates.ToMessage(),
                OriginalReleaseDate  = originaldates.ToMessage(),
                ProductCode = productCodes.Value,
                Labels = album_labels.ToList(),
                Country = countries.Value,
                CatalogNumber = catalogNumbers.Value,
                Genres = album_genres.ToArray(),
                IsPrimaryVersion = primary_version_from_tags,
                ServiceId = service_album_id,
                IsBootleg = bootleg_from_tags,
                UserTags = album_tags.ToList(),
           };

            // When no track carries a metadata album id, any stored id is cleared rather than
            // kept.
            if (metadata_album_id.Count > 0)
            {
                album.MetadataAlbumId = metadata_album_id.Value;
            }
            else
            {
                album.MetadataAlbumId = default(Sooid?);
            }

            // The album is saved before its tracks, which already carry this album's id.
            UpdateAlbum(album, null, null);

            foreach (LocalTrack t in only_tracks)
            {
                // Each track is stamped with the current settings sequence before it is stored.
                t.ClumpingSettingsSeq = _settings.ClumpingSettingsSeq;
                _db.PutTrack(t, null, null, false);
            }
           
            // The counter persists across calls and counts only clumps that reach this point,
            // since skipped ones return earlier. The flush runs on the 100th, 200th and each later
            // hundredth processed clump.
            if(( ++_clump_count % 100 ) == 0)
            {
                _db.Flush();
            }

            // Lite data is read back after the saves. Tracks not found are skipped, and existing
            // entries in the map are overwritten.
            foreach (var only in tracks)
            {
                TrackLiteData data;
                if (_db.TryGetValue(only.TrackId, out data))
                {
                    tracks_to_load[only.TrackId] = data;
                }
            }
            // Memory is released only after every use of the clumping tracks above, including the
            // lite-data lookup.
            foreach (var raw in tracks)
            {
                raw.ReleaseMemory();
            }
        }
    }
}
