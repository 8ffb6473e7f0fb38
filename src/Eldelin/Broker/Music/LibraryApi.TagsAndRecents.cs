/*
 * Handles tag lookup and editing plus a profile's history of recent items on the shared library
 * object. Each public method queues its work with Post and, where a callback is given, passes the
 * result back through the client context's Post. Recents are written through ReportRecent, which
 * turns whichever item or id it receives into a Recent record and hands it to
 * _library.RecordRecent; NotifyLongNav and the AddRecentSearch overloads are thin entry points
 * into it. GetRecents and GetRecentsv2 load a profile's stored recents, filter them by the
 * DebugHistory mode, convert them with ToRecentLite, and may sort and cap them.
 * EnsureRecentsInitialized subscribes, once, library delete and record events that are forwarded
 * to every RecentsList of the matching profile, and RemoveRecent deletes a stored recent together
 * with all entries AreIdenticalRecents considers the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Messaging;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;
using Eldelin.Broker.Messages.Api;
using Eldelin.Broker.Metadata;
using Eldelin.Concurrency;
using Eldelin.ServiceProxy;
using Zalsabex.Broker.Recommends;

namespace Eldelin.Broker.Music
{
    public partial class  LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary
    {
        /// <summary>
        /// Looks up a tag once the library is loaded and passes either Status.NotFound or the tag's
        /// details, built for the given profile, back to the caller's context.
        /// </summary>
        public void GetTag(Profile p, Sooid tag_id, ResultCallback<Tag> cb_result)
        {
            Post(
                clientcx =>
                {
                    // When EnsureLoaded returns false, this method posts nothing more and just
                    // returns.
                    if (!EnsureLoaded(clientcx, cb_result))
                    {
                        return;
                    }

                    LibraryTag tag = _library.GetTag(tag_id);
                    // A tag flagged IsDeleted is answered exactly like a missing one, so a deleted
                    // tag's details are never returned.
                    if (tag == null || tag.IsDeleted)
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                        return;
                    }
                    // The details are built here, inside the posted work, and only the finished
                    // value is handed to the client context.
                    LibraryTagDetails details = tag.GetDetails(_library, p);
                    clientcx.Post(() => cb_result(details));
                });
        }

        /// <summary>
        /// Passes the parameters straight to TagManager.Create and forwards the Result it returns,
        /// success or failure alike, to the caller's context.
        /// </summary>
        public void CreateTag(CreateTagParameters ps, ResultCallback<CreateTagResult> cb_result)
        {
			Post(clientcx =>
			{
				if (!EnsureLoaded(clientcx, cb_result))
				{
					return;
				}

				Result<CreateTagResult> tag = _library.TagManager.Create(ps);
				clientcx.Post(() => cb_result(tag));
				});
		}

        /// <summary>
        /// Same shape as CreateTag: TagManager.Edit does the work and its Result is forwarded
        /// unchanged to the caller's context.
        /// </summary>
        public void EditTag(TagBase tag, EditTagParameters ps, ResultCallback<EditTagResult> cb_result)
        {
			Post(clientcx =>
			{
				if (!EnsureLoaded(clientcx, cb_result))
				{
					return;
				}

				Result<EditTagResult> tag_result = _library.TagManager.Edit(tag, ps);
				clientcx.Post(() => cb_result(tag_result));
			});
		}

        /// <summary>
        /// TagManager.Delete reports through its own callback rather than a return value, so the
        /// result is relayed to the client context from inside that callback, whenever Delete
        /// invokes it.
        /// </summary>
        public void DeleteTags(IList<TagBase> tags, ResultCallback cb_result)
        {
			Post(clientcx =>
			{
				if (!EnsureLoaded(clientcx, cb_result))
				{
					return;
				}

                _library.TagManager.Delete(tags, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Single-tag form of DeleteTags: the tag is wrapped in a one-element array and goes
        /// through the same TagManager.Delete path.
        /// </summary>
        public void DeleteTag(TagBase tag, ResultCallback cb_result)
        {
			Post(clientcx =>
			{
				if (!EnsureLoaded(clientcx, cb_result))
				{
					return;
				}

				_library.TagManager.Delete(new [] { tag }, result  =>
				{
					clientcx.Post(() => cb_result(result));
				});
			});
        }

        /// <summary>
        /// Always true; GetRecents is offered unconditionally.
        /// </summary>
        public bool SupportsGetRecents => true;
        /// <summary>
        /// Loads the profile's stored recents, keeps those accepted by the local filter, converts
        /// each with ToRecentLite, then sorts and caps the list as the filter decided before
        /// posting it back as a DataList.
        /// </summary>
        public void GetRecents(Profile profile, string mode, ResultCallback<DataList<RecentItem>> cb_result)
        {
            Post(clientcx =>
            {
                // No EnsureLoaded check is made here, unlike the tag methods; this assert is the
                // only guard before _library is used.
                Log.Assert(_library != null, "Library was not expected to be null.");

                // The history mode is read once per call and captured by the local filter below.
                HistoryMode hm = DebugHistory.History;
                IEnumerable<Recent> recents = _library.ProfileDb.LoadRecents(profile.ProfileId.GuidData);

                // sort and limit start as "keep order, no cap"; the filter sets them as a side
                // effect, so they only hold their final values after ToList has enumerated the
                // Where below, which is why the switch after it sees them.
                var sort    = false;
                var limit   = -1;
                // In Day and Week modes the two mode rules alone decide each item and the later
                // filters are skipped; in Normal mode an item is dropped when its DataType
                // contains "Lite" or "Editorial" or its Type is one of the four listed values.
                bool exists(Recent recent)
                {
                    if (hm != HistoryMode.Normal)
                    {
                        switch( hm )
                        {
                            // Any Type containing "_nav" passes if newer than 30 days; anything
                            // else passes only if DataType is "work" and it is newer than one day.
                            // For example, an "album_nav" recent from 10 days ago is kept, while a
                            // "work" recent from 2 days ago is dropped.
                            case HistoryMode.Day:
                            {
                                sort    = true;
                                limit   = 2;

                                // t[0] is one day back and t[1] thirty days back; both are
                                // recomputed for every recent checked.
                                var t = new[]
                                {
                                    RealTime.UtcNow.AddDays(-1),
                                    RealTime.UtcNow.AddDays(-30)
                                };

                                if(0 <= recent.Type.IndexOf("_nav", StringComparison.InvariantCultureIgnoreCase) && recent.Time > t[1])
                                {
                                    return true;
                                }

                                return 
                                    recent.Time > t[0] &&
                                    recent.DataType == 
                                        "work";
                            }

                            // Same shape as Day, but "_nav" items may be up to 720 days old and
                            // the one-day rule accepts either "workperformance" or "work".
                            case HistoryMode.Week:
                            {
                                sort    = true;
                                limit   = 2;

                                var t = new[]
                                {
                                    RealTime.UtcNow.AddDays(-1),
                                    RealTime.UtcNow.AddDays(-720)
                                };

                                if(0 <= recent.Type.IndexOf("_nav", StringComparison.InvariantCultureIgnoreCase) && recent.Time > t[1])
                                {
                                    return true;
                                }

                                return 
                                    recent.Time > t[0] &&
                                    (    recent.DataType == "workperformance" || 
                                        recent.DataType == "work");
                            }
                        }
                    }

                    // A case-insensitive substring test, so "lite" or "EDITORIAL" anywhere in
                    // DataType also drops the item; a null DataType skips this test.
                    if (recent.DataType != null && (0 <= recent.DataType.IndexOf("Lite", StringComparison.InvariantCultureIgnoreCase) || 0 <= recent.DataType.IndexOf("Editorial", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return false;
                    }

                    // These Type values are matched exactly and case-sensitively, unlike the
                    // substring tests above.
                    switch( recent.Type )
                    {
                        case "department":  return false;
                        case "editorial.card.activated":  return false;
                        case "editorial.page.activated": return false;
                        case "editorial.page.closed": return false;
                    }

                    return true;
                }

                // ToRecentLite's Result is read for each item in turn, in load order, and items
                // that convert to null are dropped.
                List<RecentItem> recent_items = recents
                    .Where(exists)
                    .Select(c => ToRecentLite(c, profile).Result)
                    .Where(c => c != null)
                    .ToList();

                // In Day or Week mode sort is true and limit 2: items with weights 5, 9 and 1 come
                // out as 9 then 5. In Normal mode sort stays false and limit -1, so the converted
                // list keeps its load order in full.
                IEnumerable<RecentItem> readable = sort switch
                {
                    true when limit < 0 =>
                        recent_items.OrderByDescending(c => c.Weight).ToList(),
                    true =>
                        recent_items.OrderByDescending(c => c.Weight).Take(limit).ToList(),
                    _ when limit < 0 =>
                        recent_items.ToList(),
                    _ =>
                        recent_items.Take(limit).ToList()
                };

                // The caller always receives a list, possibly empty, never an error status.
                clientcx.Post( () => cb_result( new DataList<RecentItem>(readable) ) );
            });
        }

        /// <summary>
        /// Always true; GetRecentsv2 is offered unconditionally.
        /// </summary>
        public bool SupportsGetRecentsv2 => true;
        /// <summary>
        /// Same pipeline and filter as GetRecents; the only difference is that langPreferences is
        /// passed on to ToRecentLite for each conversion.
        /// </summary>
        public void GetRecentsv2(Profile profile, string mode, IList<string> langPreferences, ResultCallback<DataList<RecentItem>> cb_result)
        {
            Post(clientcx =>
            {
                Log.Assert(_library != null, "Library was not expected to be null.");

                // Read once per call and captured by the filter, as in GetRecents.
                HistoryMode hm = DebugHistory.History;
                IEnumerable<Recent> recents = _library.ProfileDb.LoadRecents(profile.ProfileId.GuidData);

                // Final values are set by the filter while ToList enumerates it, before the switch
                // below reads them.
                var sort    = false;
                var limit   = -1;
                // Same rules as the filter in GetRecents; a change to one should be made to both
                // to keep the two lists consistent.
                bool exists(Recent recent)
                {
                    if (hm != HistoryMode.Normal)
                    {
                        switch( hm )
                        {
                            case HistoryMode.Day:
                            {
                                sort    = true;
                                limit   = 2;

                                var t = new[]
                                {
                                    RealTime.UtcNow.AddDays(-1),
                                    RealTime.UtcNow.AddDays(-30)
                                };

                                if(0 <= recent.Type.IndexOf("_nav", StringComparison.InvariantCultureIgnoreCase) && recent.Time > t[1])
                                {
                                    return true;
                                }

                                return 
                                    recent.Time > t[0] &&
                                    recent.DataType == "work";
                            }

                            case HistoryMode.Week:
                            {
                                sort    = true;
                                limit   = 2;

                                var t = new[]
                                {
                                    RealTime.UtcNow.AddDays(-1),
                                    RealTime.UtcNow.AddDays(-720)
                                };

                                if(0 <= recent.Type.IndexOf("_nav", StringComparison.InvariantCultureIgnoreCase) && recent.Time > t[1])
                                {
                                    return true;
                                }

                                return 
                                    recent.Time > t[0] &&
                                    (    recent.DataType == "workperformance" || 
                                        recent.DataType == "work");
                            }
                        }
                    }

                    if (
                        recent.DataType != null && 
                        (
                            0 <= recent.DataType.IndexOf("Lite", StringComparison.InvariantCultureIgnoreCase) || 
                            0 <= recent.DataType.IndexOf("Editorial", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return false;
                    }

                    switch( recent.Type )
                    {
                        case "department":  return false;
                        case "editorial.card.activated": return false;
                        case "editorial.page.activated": return false;
                        case "editorial.page.closed": return false;
                    }

                    return true;
                }

                // Conversion here also receives langPreferences; null conversions are dropped as
                // before.
                List<RecentItem> recent_items = recents
                    .Where(exists)
                    .Select(c => ToRecentLite(c, profile, langPreferences).Result)
                    .Where(c => c != null)
                    .ToList();

                // Same ordering and capping rules as GetRecents: sorted by descending Weight and
                // capped at two in Day and Week modes, unchanged otherwise.
                IEnumerable<RecentItem> readable = sort switch
                {
                    true when limit < 0 =>
                        recent_items.OrderByDescending(c => c.Weight).ToList(),
                    true =>
                        recent_items.OrderByDescending(c => c.Weight).Take(limit).ToList(),
                    _ when limit < 0 =>
                        recent_items.ToList(),
                    _ =>
                        recent_items.Take(limit).ToList()
                };

                clientcx.Post( () => cb_result( new DataList<RecentItem>(readable) ) );
            });
        }

        /// <summary>
        /// Returns true as soon as Album, Work, Performer or Track, checked in that order, holds
        /// the matching Lite metadata type; a type pattern never matches null, so an item with all
        /// four null gives false.
        /// </summary>
        static bool IsStreaming( RecentItem item )
        {
            switch( item.Album )
            {
                case MetadataAlbumLite _:
                {
                    return true;
                }
            }

            switch( item.Work )
            {
                case MetadataWorkLite _:
                {
                    return true;
                }
            }

            switch( item.Performer )
            {
                case MetadataPerformerLite _:
                {
                    return true;
                }
            }

            switch( item.Track )
            {
                case MetadataTrackLite _:
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Subscribes the two library recent events at most once; the flag makes later calls return
        /// at once, so handlers are never added twice.
        /// </summary>
        void EnsureRecentsInitialized()
        {
            if (_didinit_recents)
            {
                return;
            }

            // The flag is set before subscribing, so a call made from within a subscription cannot
            // subscribe again.
            _didinit_recents = true;

            _library.RecentDeleted += 
                (_, profileid, recentid) =>
                {
                    Log.WriteInfo("recent deleted from library");
                    // Each list whose profile GuidData matches is told about the deletion; lists
                    // for other profiles are left alone.
                    foreach (RecentsList x in _recents_lists)
                    {
                        if (profileid == x.ProfileId.GuidData)
                        {
                            x.NotifyRecentDeleted(recentid);
                        }
                    }
                };

            _library.RecentRecorded += 
                (_, recent) =>
                {
                    // A newly recorded recent goes to every list of the same profile, matched on
                    // the GuidData value.
                    foreach (RecentsList x in _recents_lists)
                    {
                        if (recent.ProfileId == x.ProfileId.GuidData)
                        {
                            x.NotifyRecentAdded(recent);
                        }
                    }
                };
        }

        /// <summary>
        /// Calls Update on every registered RecentsList, regardless of profile.
        /// </summary>
        void RecentsEndMutation()
        {
            foreach (RecentsList recent in _recents_lists)
            {
                recent.Update();
            }
        }

        /// <summary>
        /// Records a "long_nav" recent for a work, performer, album or track id; any other datatype
        /// value is ignored. ReportRecent posts again, so the recording happens in a later queued
        /// step.
        /// </summary>
        public void NotifyLongNav(Sooid profileid, string datatype, Sooid sooid)
        {
            Post(() =>
            {
                TinySooid.Get(sooid);
                string  cmd     = datatype;
                switch(cmd)
                {
                    case "work":
                    {
                        ReportRecent(profileid, type: "long_nav", workid: TinySooid.Get(sooid));
                        break;
                    }

                    case "performer":
                    {
                        ReportRecent(profileid, type: "long_nav", performerid: TinySooid.Get(sooid));
                        break;
                    }
                    
                    case "album":
                    {
                        ReportRecent(profileid, type: "long_nav", albumid: TinySooid.Get(sooid));
                        break;
                    }
                    
                    case "track":
                    {
                        ReportRecent(profileid, type: "long_nav", trackid: TinySooid.Get(sooid));
                        break;
                    }
                }
            });
        }
     
        /// <summary>
        /// Always true; each overload below records a "search" recent and returns no result to the
        /// caller.
        /// </summary>
        public bool SupportsAddRecentSearch => true;
        public void AddRecentSearch(Profile profile, BrowserGenre genre)
        {
            Post( (ClientContext clientcx) => 
            {
                // Only the genre's Name is stored, so it goes down ReportRecent's genre branch and
                // is saved as data type "genre".
                ReportRecent(profile.ProfileId, type: "search", genre: genre.Name);
            });
        }

        public void AddRecentSearch(Profile profile, string text)
        {
            Post((ClientContext clientcx) =>
            {
                // Free text takes ReportRecent's text branch and is saved as data type "string".
                ReportRecent(profile.ProfileId, type:  "search", text: text);
            });
        }

        public void AddRecentSearch(Profile profile, AlbumBase album)
        {
            Post((ClientContext clientcx) =>
            {
                ReportRecent(profile.ProfileId, type: "search", album: album);
            });
        }

        public void AddRecentSearch(Profile profile, TrackBase track)
        {
            Post((ClientContext clientcx) =>
            {
                ReportRecent(profile.ProfileId, type: "search", track: track);
            });
        }

        public void AddRecentSearch(Profile profile, PerformerBase performer)
        {
            Post((ClientContext clientcx) =>
            {
                ReportRecent(profile.ProfileId, type: "search", performer: performer);
            });
        }

        public void AddRecentSearch(Profile profile, WorkBase work)
        {
            Post((ClientContext clientcx) =>
            {
                ReportRecent(profile.ProfileId, type: "search", work: work);
            });
        }

        public void AddRecentSearch(Profile profile, TagBase tag)
        {
            Post((ClientContext clientcx) =>
            {
                ReportRecent(profile.ProfileId, type: "search", tag: tag);
            });
        }

        public void AddRecentSearch(Profile profile, PlaylistBase playlist)
        {
            Post((ClientContext clientcx) =>
            {
                ReportRecent(profile.ProfileId, type: "search", playlist: playlist);
            });
        }

        public void AddRecentSearch(Profile profile, Channel channel)
        {
            Post((ClientContext clientcx) =>
            {
                ReportRecent(profile.ProfileId, type: "search", channel: channel);
            });
        }

        /// <summary>
        /// Two recents match when profile, Type, DataType, Text and Genre are equal and their sets
        /// of present ids share a value, or both sets are empty. For example, first {MetadataId 7,
        /// ContentId 7} and second {LibraryId 12, MetadataId 7} share 7, so they match.
        /// </summary>
        bool AreIdenticalRecents(Recent first, Recent second)
        {
            // Exactly one null makes the pair different.
            if(first == null && second != null)
            {
                return false;
            }

            if(first != null && second == null)
            {
                return false;
            }

            if(first.ProfileId != second.ProfileId)
            {
                return false;
            }

            if(first.Type != second.Type)
            {
                return false;
            }

            if(first.DataType != second.DataType)
            {
                return false;
            }

            // Collects whichever of the three ids are set, so an id in one field can match the
            // same value held in a different field of the other recent.
            List<long> firstIds = new[] { first.MetadataId, first.ContentId, first.LibraryId }.Where(x => x.HasValue).Select(x => x.Value).ToList();
            List<long> secondIds = new[] { second.MetadataId, second.ContentId, second.LibraryId }.Where(x => x.HasValue).Select(x => x.Value).ToList();

            // With no shared id the pair differs, unless both sets are empty, in which case Text
            // and Genre alone decide.
            if (!firstIds.Any(firstId => secondIds.Contains(firstId)))
            {
                if (firstIds.Count != 0 || secondIds.Count != 0)
                {
                    return false;
                }
            }

            if (first.Text != second.Text)
            {
                return false;
            }

            if (first.Genre != second.Genre)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the stored recent with the item's RecentId and every other stored recent that
        /// AreIdenticalRecents matches to it, so repeated entries for the same thing vanish
        /// together; if no stored recent has that id, nothing is deleted.
        /// </summary>
        public void RemoveRecent(RecentItem recentItem)
        {
            Post(() =>
            {
                IEnumerable<Recent> recents = _library.ProfileDb.LoadRecents(recentItem.ProfileId.GuidData);

                var recent = recents.FirstOrDefault(x => x.RecentId == recentItem.RecentId);
                if (recent != null)
                {
                    // The chosen recent matches itself, so its own id is always among those
                    // deleted.
                    var recentIdsToDelete = recents.Where(loadedRecentItem => AreIdenticalRecents(loadedRecentItem, recent)).Where(x => x != null).Select(x => x.RecentId).ToArray();
                    _library.DeleteRecents(recentItem.ProfileId.GuidData, recentIdsToDelete);
                }
            });
        }

        /// <summary>
        /// Builds one Recent from the first kind of data present, in this order: album, track,
        /// performer, work, performance, channel, playlist, tag, text, genre; any later arguments
        /// are ignored. Object arguments are first reduced to their ids.
        /// </summary>
        internal void ReportRecent(
            Sooid           profileid,
            string          type,
            Channel         channel         = null,
            AlbumBase       album           = null,
            TrackBase       track           = null,
            PerformerBase   performer       = null,
            PerformanceBase performance     = null,
            WorkBase        work            = null,
            TagBase         tag             = null,
            PlaylistBase    playlist        = null,
            MixBase         mix             = null,
            long?           albumid         = null,
            long?           trackid         = null,
            long?           performerid     = null,
            long?           performanceid   = null,
            long?           workid          = null,
            Sooid?          tagid           = null,
            Sooid?          playlistid      = null,
            Sooid?          mixid           = null,
            Sooid?          channelid       = null,
            string          text            = null,
            string          genre           = null,
            DateTime?       timestamp       = null)
        {
            Post(() =>
            {
                // Mixes are never recorded, whether given as an object or an id.
                if (mix != null || mixid.HasValue)
                {
                    return;
                }

                // Time falls back to the current UTC time when no timestamp is given.
                var recent = new Recent
                {
                    ProfileId   = profileid.GuidData,
                    Type        = type,
                    Time        = timestamp ?? RealTime.UtcNow
                };

                // An object argument overrides an id argument of the same kind.
                if (album != null)
                {
                    albumid = album.AlbumId;
                }
                if (performer != null)
                {
                    performerid = performer.PerformerId;
                }
                if (work != null)
                {
                    workid = work.WorkId;
                }
                if (performance != null)
                {
                    performanceid = performance.PerformanceId;
                }
                if (track != null)
                {
                    trackid = track.TrackId;
                }
                if (tag != null)
                {
                    tagid = tag.TagId;
                }
                if (playlist != null)
                {
                    playlistid = playlist.PlaylistId;
                }
                if (channel != null)
                {
                    channelid = channel.ChannelId;
                }

                // A library album found by id fills LibraryId, takes MetadataId from its first
                // source id if it has any, and uses ContentId from the library id when its content
                // comes from the library, else from MetadataId. An album not found, say id 42,
                // gets ContentId and MetadataId both set to 42.
                if (albumid.HasValue)
                {
                    recent.DataType = "album";
                    LibraryAlbum library_album = _library.GetAlbumById(albumid.Value, true, true);
                    if (library_album != null)
                    {
                        recent.LibraryId = library_album.AlbumId;
                        IEnumerable<long> source_ids = library_album.GetSourceIds();
                        // The count check keeps First from running on an empty sequence; with no
                        // source ids, MetadataId stays unset.
                        if (source_ids.Count() > 0)
                        {
                            recent.MetadataId = source_ids.First();
                        }
                        if (library_album.ContentSource == MediaSource.Library)
                        {
                            recent.ContentId = library_album.AlbumId;
                        }
                        else
                        {
                            recent.ContentId = recent.MetadataId;
                        }
                    }
                    else
                    {
                        recent.ContentId = recent.MetadataId = albumid.Value;
                    }
                }
                else if (trackid.HasValue)
                {
                    // Tracks follow exactly the album rules: library id, first source id, and a
                    // ContentId chosen by ContentSource.
                    recent.DataType = "track";
                    LibraryTrack library_track = _library.GetTrackById(trackid.Value, true, true);
                    if (library_track != null)
                    {
                        recent.LibraryId = library_track.TrackId;
                        IEnumerable<long> source_ids = library_track.GetSourceIds();
                        if (source_ids.Count() > 0)
                        {
                            recent.MetadataId = source_ids.First();
                        }
                        if (library_track.ContentSource == MediaSource.Library)
                        {
                            recent.ContentId = library_track.TrackId;
                        }
                        else
                        {
                            recent.ContentId = recent.MetadataId;
                        }
                    }
                    else
                    {
                        recent.ContentId = recent.MetadataId = trackid.Value;
                    }
                }
                else if (performerid.HasValue)
                {
                    // Performers found in the library get LibraryId and possibly MetadataId but no
                    // ContentId; only the not-found case sets ContentId.
                    recent.DataType = "performer";
                    LibraryPerformer library_performer = _library.GetPerformerById(performerid.Value, true, true);
                    if (library_performer != null)
                    {
                        recent.LibraryId = library_performer.PerformerId;
                        IEnumerable<long> source_ids = library_performer.GetSourceIds();
                        if (source_ids.Count() > 0)
                        {
                            recent.MetadataId = source_ids.First();
                        }
                    }
                    else
                    {
                        recent.ContentId = recent.MetadataId = performerid;
                    }
                }
                else if (workid.HasValue)
                {
                    // Works are resolved like performers: no ContentId when found in the library.
                    recent.DataType = "work";
                    LibraryWork library_work = _library.GetWorkById(workid.Value, true, true);
                    if (library_work != null)
                    {
                        recent.LibraryId = library_work.WorkId;
                        IEnumerable<long> source_ids = library_work.GetSourceIds();
                        if (source_ids.Count() > 0)
                        {
                            recent.MetadataId = source_ids.First();
                        }
                    }
                    else
                    {
                        recent.ContentId = recent.MetadataId = workid.Value;
                    }
                }
                else if (performanceid.HasValue)
                {
                    // A performance is recorded as its work through a fresh ReportRecent call,
                    // first from the library and then from cached metadata; that call posts again,
                    // so the work recent is stored later. If neither source knows the performance,
                    // a "performance" recent with no ids is recorded.
                    recent.DataType = "performance";
                    LibraryPerformance library_performance = _library.GetPerformanceById(performanceid.Value, true);
                    if (library_performance != null)
                    {
                        ReportRecent(profileid, type, work: library_performance.Work);
                        return;
                    }

                    PerformanceLite performance_lite = _state.Metadata.GetCachedPerformanceLite(performanceid.Value, null);
                    if (performance_lite != null)
                    {
                        ReportRecent(profileid, type, work: performance_lite.Work);
                        return;
                    }
                }
                else if (channelid.HasValue)
                {
                    // LibraryId is set only for a channel present in the radio library and marked
                    // IsInLibrary, and MetadataId only when the channel id's Type is in the listed
                    // set; without both, nothing is recorded.
                    recent.DataType = "channel";
                    if (_state.Radio.Library.TryGetChannel(channelid.Value, out Eldelin.Broker.Radio.Channel radio_channel) && radio_channel.IsInLibrary)
                    {
                        recent.LibraryId = TinySooid.Get(channelid.Value);
                    }
                    if (new byte[] { 34, 35, 37, 51 }.Contains(channelid.Value.Type))
                    {
                        recent.MetadataId = TinySooid.Get(channelid.Value);
                    }
                    if (!recent.MetadataId.HasValue || !recent.LibraryId.HasValue)
                    {
                        return;
                    }
                }
                else if (playlistid.HasValue)
                {
                    // Playlists and tags carry only a LibraryId, derived from their Sooid through
                    // TinySooid.Get.
                    recent.DataType = "playlist";
                    recent.LibraryId = TinySooid.Get(playlistid);
                }
                else if (tagid.HasValue)
                {
                    recent.DataType = "tag";
                    recent.LibraryId = TinySooid.Get(tagid);
                }
                else if (text != null)
                {
                    // Text searches are saved under data type "string", which is the value
                    // AreIdenticalRecents and RemoveRecent later compare.
                    recent.DataType = "string";
                    recent.Text = text;
                }
                else if (genre != null)
                {
                    recent.DataType = "genre";
                    recent.Genre = genre;
                }
                else
                {
                    // Nothing identifiable was given, so no recent is recorded.
                    return;
                }

                // Reached only when a Recent was built; all early returns above skip recording.
                _library.RecordRecent(recent);
            });
        }

        /// <summary>
        /// Reflects the _supports_listen_later field rather than a constant.
        /// </summary>
        public bool SupportsListenLater => _supports_listen_later;
        /// <summary>
        /// After the load check, this always posts a new empty DataList; nothing is read from the
        /// profile or language preferences.
        /// </summary>
        public void GetListenLater(Profile profile, IList<string> langPreferences, ResultCallback<DataList<ListenLaterItem>> cb_result)
        {
            Post(clientcx =>
            {
				if (!EnsureLoaded(clientcx, cb_result))
				{
                    return;
                }

                var list    = new DataList<ListenLaterItem>();
                clientcx.Post(() => cb_result(list));
            });
        }
    }
    
}
