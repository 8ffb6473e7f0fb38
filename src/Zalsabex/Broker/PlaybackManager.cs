using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Transport;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;
using Utils = Zalsabex.Broker.Api.Utils;

namespace Zalsabex.Broker
{
    /// <summary>
    /// variable playback manager - all playback services call
    /// through this interface to adorn real media a little playback wisdom
    /// </summary>
    public abstract class PlaybackManager
    {
        /// <summary>
        /// sooid prefixes it handles for tracks
        /// </summary>
        public virtual byte[] TrackSooidTypes { get { return new byte[] { }; } }

        /// <summary>
        /// sooid prefixes it handles for channels
        /// </summary>
        public virtual byte[] ChannelSooidTypes { get { return new byte[] { }; } }

        #region deserializations

        /// <summary>
        /// inflate a serialized channel into an IPlayable object
        /// usually used to deserialize playqueues/channel histories (but channels are
        /// just an IPlayable object, so there could be other uses)
        /// </summary>
        /// <param name="media"></param>
        /// <returns></returns>
        public virtual ChannelMedia DeserializeChannel(ChannelMediaData media)
        {
            // Logs the unhandled data before throwing, so the failing item can be seen even if the
            // caller swallows the exception.
            Debug.WriteWarning("Don't know how to deserialize: " + media);
            // The base never inflates a channel; a subclass that declares channel prefixes is
            // expected to override this.
            throw new NotSupportedException();
        }

        /// <summary>
        /// inflate a serialized track object into an IPlayable object
        /// usually used to deserialize playqueues/track histories (but tracks are
        /// just an IPlayable object, so there could be other uses)
        /// </summary>
        /// <param name="media"></param>
        /// <returns></returns>
        public virtual TrackMedia DeserializeTrack(TrackMediaData media)
        {
            // Same rule as channel deserialization: warn, then throw, so an unsupported track is
            // never silently dropped from a restored queue.
            Debug.WriteWarning("Don't know how to deserialize: " + media);
            throw new NotSupportedException();
        }

        #endregion

        #region collection creation

        /// <summary>
        /// create a list of tracks for an album
        /// required for playback management support
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="mediaid"></param>
        /// <param name="favoritesonly"></param>
        /// <param name="includehidden"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateAlbum(Sooid profileid, long mediaid, bool favoritesonly, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            // Every Create default reports NotFound rather than throwing. The batch helpers below
            // skip non-success results, so an unsupported kind just contributes no tracks.
            cb_result(Status.NotFound);
        }

        /// <summary>
        /// create a list of tracks for a composer
        /// required for playback management support
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="mediaid"></param>
        /// <param name="includehidden"></param>
        /// <param name="includeallperformances"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateComposer(Sooid profileid, long mediaid, bool includehidden, bool includeallperformances, ResultCallback<IList<TrackMedia>> cb_result)
        {
            cb_result(Status.NotFound);        
        }

        /// <summary>
        /// create a list of tracks for a work
        /// required for playback management support
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="mediaid"></param>
        /// <param name="includehidden"></param>
        /// <param name="includeallperformances"></param>
        /// <param name="cb_result"></param>
		public virtual void CreateWork(Sooid profileid, long mediaid, bool includehidden, bool includeallperformances, ResultCallback<IList<TrackMedia>> cb_result)
		{
			cb_result(Status.NotFound);
		}

		/// <summary>
		/// create a list of tracks for a performance
		/// required for playback management support
		/// </summary>
		/// <param name="profileid"></param>
		/// <param name="source_hint"></param>
		/// <param name="mediaid"></param>
		/// <param name="includehidden"></param>
		/// <param name="cb_result"></param>
		public virtual void CreatePerformance(Sooid profileid, MediaSource? source_hint, long mediaid, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            cb_result(Status.NotFound);
        }
        
        /// <summary>
        /// create a list of tracks for a performer
        /// required for playback management support
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="mediaid"></param>
        /// <param name="includehidden"></param>
        /// <param name="cb_result"></param>
        public virtual void CreatePerformer(Sooid profileid, long mediaid, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            cb_result(Status.NotFound);
        }

        /// <summary>
        /// create a list of tracks for a track
        /// required for playback management support
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="mediaid"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTrack(Sooid profileid, long mediaid, long? playlistitemid, ResultCallback<IList<TrackMedia>> cb_result)
        {
            cb_result(Status.NotFound);
        }

        /// <summary>
        /// create a list of tracks for a playlist
        /// required for playback management support
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="mediaid"></param>
        /// <param name="cb_result"></param>
        public virtual void CreatePlaylist(Sooid profileid, long mediaid, ResultCallback<IList<TrackMedia>> cb_result)
        {
            cb_result(Status.NotFound);
        }
        
        /// <summary>
        /// create a list of tracks for a channel
        /// required for playback management support
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="mediaid"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateChannel(Sooid profileid, long mediaid, ResultCallback<ChannelMedia> cb_result)
        {
            // Channels produce a single ChannelMedia rather than a track list, so this one is not
            // used by the batch helpers.
            cb_result(Status.NotFound);
        }
        #endregion
        #region logging hooks

        /// <summary>
        /// Logging hooks default to no-ops, so subclasses override only the events they record.
        /// </summary>
        public virtual void NotifyPlaybackInterrupted(Transport.Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
        }

        public virtual void NotifyPlaybackResumed(Transport.Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
        }

        public virtual void NotifyPlaybackStarted(Transport.Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
        }

        /// <summary>
        /// The two accounting values are passed through untouched; the base gives them no meaning.
        /// </summary>
        public virtual void NotifyPlaybackEnded(Transport.Zone zone, IPlayable media, Sooid? profileid, int accountingseconds, int accountingmaxpos, AudioPlaybackInfo info)
        {
        }

        public virtual void NotifyPlaybackSeek(Transport.Zone zone, IPlayable media, Sooid? profileid, int fromPosition, int toPosition, AudioPlaybackInfo info)
        {
        }

		/// <summary>
		/// notify us that there was a problem playing a piece of media
		/// </summary>
		/// <param name="zone"></param>
		/// <param name="media"></param>
		/// <param name="info"></param>
		/// <returns>
		/// should we stop playback?  there was some misgiving OR we put something else on the zone
		/// </returns>
		public virtual bool NotifyCorruptMedia(Transport.Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
			// False means the caller keeps playback going; an override returns true when it wants
			// playback stopped, for example after it has put other media on the zone.
			return false;
		}

        public virtual void NotifyLoggedOut(Transport.Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
        }

        public virtual void NotifyMediaTooSlow(Transport.Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
        }

        #endregion

        /// <summary>
        /// simple, returns info object with title/device/playableid etc
        /// overides may look for additional info in the zonal library, image url etc
        /// </summary>
        /// <param name="zoneid"></param>
        /// <param name="media"></param>
        /// <param name="cb_info"></param>
        public virtual void GetPlaybackInfo(Sooid zoneid, IPlayable media, long realmediaid, ResultCallback<AudioPlaybackInfo> cb_info)
        {
            // NotFound by default, so a caller must cope with having no playback info for this
            // manager.
            cb_info(Status.NotFound);
        }



        /// <summary>
        /// create a collection mediaify from a colleciton of spots in the library
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="tracks"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTracksFromTracks(Sooid profileid, IList<TrackBase> tracks, ResultCallback<IList<TrackMedia>> cb_result)
        {
            // Gathers the track lists of several items, possibly completing out of order, into one
            // list that keeps the input order.
            ResultCallback<IList<TrackMedia>> finish = cb_result;
            // Keyed by input position, so the final list follows the order of the tracks argument
            // and not the order in which callbacks return.
            SortedList<int, IList<TrackMedia>> list = new SortedList<int, IList<TrackMedia>>();
            // One more than the item count. The extra one is held until the loop ends, so
            // callbacks that complete synchronously cannot reach zero and finish early. With 3
            // tracks count starts at 4: three callbacks bring it to 1, and the trailing call below
            // brings it to 0.
            int count = tracks.Select(x => x.TrackId).ToList().Count + 1;
            Thunk finish_count = () =>
            {
                // Whichever call brings the count to zero delivers the result, and it is delivered
                // exactly once.
                if (--count == 0)
                {
                    // Flattens the per-item lists in index order. Items that failed left gaps in
                    // the keys and simply add nothing.
                    finish(list.OrderBy(x => x.Key).SelectMany(x => x.Value).ToArray());
                }
            };

            var alltracks = tracks.Select(x => x.TrackId).ToList();
            for (int i = 0; i < alltracks.Count; i++)
            {
                var track = alltracks[i];
                // Copied into a local so each callback captures its own position rather than the
                // shared loop variable.
                int index = i;
                CreateTrack(profileid, track, null, result =>
                {
                    // Failures are skipped without reporting, so the combined result can succeed
                    // with fewer tracks than requested, or with none.
                    if (result.IsSuccess)
                    {
                        // Each index is added at most once, so SortedList.Add never meets a
                        // duplicate key here.
                        list.Add(index, result.Value);
                    }
                    // Counted down on failure as well as success, otherwise the result would never
                    // be delivered.
                    finish_count();
                });
            }

            // Releases the extra count. With an empty input this is the only call and the result
            // is an empty array, not NotFound.
            finish_count();

        }

        /// <summary>
        /// create a colletion of mediaifiers from a collection of albums in the library
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="albums"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTracksFromAlbums(Sooid profileid, IList<AlbumBase> albums, ResultCallback<IList<TrackMedia>> cb_result)
        {
            ResultCallback<IList<TrackMedia>> finish = cb_result;
            SortedList<int, IList<TrackMedia>> list = new SortedList<int, IList<TrackMedia>>();
            // Same counting scheme as the track batch: item count plus one, released after the
            // loop.
            int count = albums.Select(x => x.AlbumId).ToList().Count + 1;
            Thunk finish_count = () =>
            {
                if (--count == 0)
                {
                    finish(list.OrderBy(x => x.Key).SelectMany(x => x.Value).ToArray());
                }
            };

            var allalbums = albums.Select(x => x.AlbumId).ToList();
            for (int i = 0; i < allalbums.Count; i++)
            {
                var track = allalbums[i];
                int index = i;
                // Albums are always expanded with favoritesonly and includehidden both false.
                CreateAlbum(profileid, track, false, false, result =>
                {
                    if (result.IsSuccess)
                    {
                        list.Add(index, result.Value);
                    }
                    finish_count();
                });
            }

            finish_count();

        }

        /// <summary>
        /// create a collection of mediaifiers from library works
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="works"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTracksFromWorks(Sooid profileid, IList<WorkBase> works, ResultCallback<IList<TrackMedia>> cb_result)
        {
            ResultCallback<IList<TrackMedia>> finish = cb_result;
            SortedList<int, IList<TrackMedia>> list = new SortedList<int, IList<TrackMedia>>();
            // Item count plus one, released by the trailing call, so an empty list still finishes.
            int count = works.Select(x => x.WorkId).ToList().Count + 1;
            Thunk finish_count = () =>
            {
                if (--count == 0)
                {
                    finish(list.OrderBy(x => x.Key).SelectMany(x => x.Value).ToArray());
                }
            };

            var allworks = works.Select(x => x.WorkId).ToList();
            for (int i = 0; i < allworks.Count; i++)
            {
                var track = allworks[i];
                int index = i;
                // Works are always expanded without hidden tracks but with all performances.
                CreateWork(profileid, track, false, true, result =>
                {
                    if (result.IsSuccess)
                    {
                        list.Add(index, result.Value);
                    }
                    finish_count();
                });
            }

            finish_count();

        }

        /// <summary>
        /// create a collection of mediaifiers from library performances
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="performances"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTracksFromPerformances(Sooid profileid, IList<PerformanceBase> performances, ResultCallback<IList<TrackMedia>> cb_result)
        {
            ResultCallback<IList<TrackMedia>> finish = cb_result;
            SortedList<int, IList<TrackMedia>> list = new SortedList<int, IList<TrackMedia>>();
            // Item count plus one, released by the trailing call after the loop.
            int count = performances.Select(x => x.PerformanceId).ToList().Count + 1;
            Thunk finish_count = () =>
            {
                if (--count == 0)
                {
                    finish(list.OrderBy(x => x.Key).SelectMany(x => x.Value).ToArray());
                }
            };

            var allperformances = performances.Select(x => x.PerformanceId).ToList();
            for (int i = 0; i < allperformances.Count; i++)
            {
                var track = allperformances[i];
                int index = i;
                // Every performance gets the source of the first one as its hint. The input is
                // never empty inside the loop, so First has an element here.
                CreatePerformance(profileid, performances.First().Source, track, false, result =>
                {
                    if (result.IsSuccess)
                    {
                        list.Add(index, result.Value);
                    }
                    finish_count();
                });
            }

            finish_count();

        }

        /// <summary>
        /// create a collection of mediaifiers from library performers
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="performers"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTracksFromPerformers(Sooid profileid, IList<PerformerBase> performers, ResultCallback<IList<TrackMedia>> cb_result)
        {
            ResultCallback<IList<TrackMedia>> finish = cb_result;
            SortedList<int, IList<TrackMedia>> list = new SortedList<int, IList<TrackMedia>>();
            // Item count plus one, released by the trailing call after the loop.
            int count = performers.Select(x => x.PerformerId).ToList().Count + 1;
            Thunk finish_count = () =>
            {
                if (--count == 0)
                {
                    finish(list.OrderBy(x => x.Key).SelectMany(x => x.Value).ToArray());
                }
            };

            var allperformers = performers.Select(x => x.PerformerId).ToList();
            for (int i = 0; i < allperformers.Count; i++)
            {
                var track = allperformers[i];
                int index = i;
                // Performers are always expanded without hidden tracks.
                CreatePerformer(profileid, track, false, result =>
                {
                    if (result.IsSuccess)
                    {
                        list.Add(index, result.Value);
                    }
                    finish_count();
                });
            }

            finish_count();

        }

        /// <summary>
        /// create a collection of mediaifiers from library composers
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="composers"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTracksFromComposers(Sooid profileid, IList<PerformerBase> composers, ResultCallback<IList<TrackMedia>> cb_result)
        {
            ResultCallback<IList<TrackMedia>> finish = cb_result;
            SortedList<int, IList<TrackMedia>> list = new SortedList<int, IList<TrackMedia>>();
            // Item count plus one. Composers arrive as PerformerBase, so their ids come from
            // PerformerId.
            int count = composers.Select(x => x.PerformerId).ToList().Count + 1;
            Thunk finish_count = () =>
            {
                if (--count == 0)
                {
                    finish(list.OrderBy(x => x.Key).SelectMany(x => x.Value).ToArray());
                }
            };

            var allcomposers = composers.Select(x => x.PerformerId).ToList();
            for (int i = 0; i < allcomposers.Count; i++)
            {
                var track = allcomposers[i];
                int index = i;
                // Composers are always expanded without hidden tracks but with all performances.
                CreateComposer(profileid, track, false, true, result =>
                {
                    if (result.IsSuccess)
                    {
                        list.Add(index, result.Value);
                    }
                    finish_count();
                });
            }

            finish_count();

        }






        /// <summary>
        /// create media from simple sooids (the thing the media was inflated from)
        /// </summary>
        /// <param name="profileid"></param>
        /// <param name="ids"></param>
        /// <param name="cb_result"></param>
        public virtual void CreateTracks(Sooid profileid, IList<long> ids, ResultCallback<IList<TrackMedia>> cb_result)
        {
            ResultCallback<IList<TrackMedia>> finish = cb_result;
            SortedList<int, IList<TrackMedia>> list = new SortedList<int, IList<TrackMedia>>();
            // Starts at the id count with no extra guard count, so the result is delivered by the
            // callback that finishes last.
            int count = ids.Count;
            // Unlike the typed batch helpers, an empty input reports NotFound instead of an empty
            // list.
            if (ids.Count == 0)
            {
                cb_result(Status.NotFound);
                return;
            }

            Thunk finish_count = () =>
            {
                if (--count == 0)
                {
                    finish(list.OrderBy(x => x.Key).SelectMany(x => x.Value).ToArray());
                }
            };

            for (int i = 0; i < ids.Count; i++)
            {
                var track = ids[i];
                int index = i;
                // The kind of item is read from the id itself. The checks below run in a fixed
                // order and the first match wins.
                var type = TinySooid.GetType(track);
                // Performer ids are tested first, ahead of album, track, playlist, performance and
                // work ids.
                if (Utils.IsPerformerId(type))
                {
                    CreatePerformer(profileid, track, false, result =>
                    {
                        if (result.IsSuccess)
                        {
                            list.Add(index, result.Value);
                        }
                        finish_count();
                    });
                }
                else if (Utils.IsAlbumId(type))
                {
                    CreateAlbum(profileid, track, false, false, result =>
                    {
                        if (result.IsSuccess)
                        {
                            list.Add(index, result.Value);
                        }
                        finish_count();
                    });
                }
                else if (Utils.IsTrackId(type))
                {
                    CreateTrack(profileid, track, null, result =>
                    {
                        if (result.IsSuccess)
                        {
                            list.Add(index, result.Value);
                        }
                        finish_count();
                    });
                }
                else if (Utils.IsPlaylistId(type))
                {
                    CreatePlaylist(profileid, track, result =>
                    {
                        if (result.IsSuccess)
                        {
                            list.Add(index, result.Value);
                        }
                        finish_count();
                    });
                }
                else if (Utils.IsPerformanceId(type))
                {
                    // No source hint is available from a bare id, so null is passed.
                    CreatePerformance(profileid, null, track, false, result =>
                    {
                        if (result.IsSuccess)
                        {
                            list.Add(index, result.Value);
                        }
                        finish_count();
                    });
                }
                else if (Utils.IsWorkId(type))
                {
                    // Works found by id use the same flags as the work batch: without hidden
                    // tracks, with all performances.
                    CreateWork(profileid, track, false, true, result =>
                    {
                        if (result.IsSuccess)
                        {
                            list.Add(index, result.Value);
                        }
                        finish_count();
                    });
                }
                else
                {
                    // An unrecognised type is logged and skipped, adding no tracks to the result.
                    Debug.WriteWarning("i don't know what to do with " + track);
                    // Still counts down, so one unknown id does not keep the whole result from
                    // being delivered.
                    finish_count();
        }
        }
        }
    }
}
