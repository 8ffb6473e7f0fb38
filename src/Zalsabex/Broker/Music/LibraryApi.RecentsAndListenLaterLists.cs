/*
 * Builds two per-profile lists for display: a recents list and a listen-later list. RecentsList
 * keeps a raw list of recent items that NotifyRecentAdded and NotifyRecentDeleted update. Its
 * Compute rebuilds the shared list from the current mode: history for "played", raw items for
 * "searches", albums by import date for "added". It then filters and deduplicates the items up to
 * _maxcount. ListenLaterList loads stored entries from the profile database, merges additions by
 * media id, and rebuilds through Compute. When items cannot be realized, it fetches track metadata
 * and recomputes once. In both classes, Update calls WriteBarrier before Compute.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Concurrency;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Utils = Zalsabex.Broker.Api.Utils;

namespace Zalsabex.Broker.Music
{
	using Profile = Zalsabex.Broker.Api.Profile;
	public partial class LibraryApi
		:	SharedObject<LibraryApi, MediaThread>
		,	LocalLibrary
		,	Api.Library
	{
		// RecentsList

		private partial class RecentsList : SharedList<RecentItem>
		{
			public Sooid ProfileId
			{
				get {return _profile.ProfileId; }
			}

			public void NotifyRecentDeleted(long recentid)
			{
				Log.WriteInfo("Notify Recent Deleted " + recentid.ToString());

				// RemoveAll returns the number removed, so the list is recomputed only when the id
				// was actually present.
				if (_rawlist.RemoveAll(x => x.RecentId == recentid) > 0)
				{
					Log.WriteInfo("    compute!");
					Compute();
				}
			}

			public void NotifyRecentAdded(Recent recent)
			{
				// Realization can yield null, and the item may be rejected by Accepts; either way
				// nothing changes and no recompute happens.
				var rec = _library.RealizeRecent(_profile, recent);
				if (rec != null && Accepts(rec))
				{
					_rawlist.Insert(0, rec);
					Compute();
				}
			}

			/// <summary>
			/// Derives synthetic album, repeated-track and performer items from play history, and
			/// caches them until the history's StateToken changes.
			/// </summary>
			private IEnumerable<RecentItem> GetHistoryItems()
			{
				var profilehistory = _library.GetHistory(_profile.ProfileId.GuidData);
				if (profilehistory.StateToken == _last_statetoken && _last_historyitems != null) return _last_historyitems;

				var historyitems = new List<RecentItem>();
				// The newest 1000 plays are reversed into chronological order. Only plays over 80%
				// of the track length count, e.g. 200 of 240 seconds (0.83) passes and 190 of 240
				// (0.79) does not. Plays with IsFromSwim true are dropped; null counts as false.
				var plays = profilehistory.GetPlaysInDescendingDateOrderSync().Take(1000)
										  .Reverse()
										  .Where(play => play.Track != null &&
														 ((double) play.SecondsPlayed / play.Track.LengthSeconds) > 0.8 &&
														 !(play.IsFromSwim ?? false));

				// Consecutive plays are grouped into runs that share the same album object,
				// compared by reference.
				AlbumLite lastalbum = null;
				var trackset = new HashSet<TrackLite>();
				var albumplays = new List<LibraryPlay>();
				var remainingplays = new List<LibraryPlay>();

				void finishBatch()
				{
					// A run becomes one album item, timed at its last play, when it has at least 2
					// distinct tracks and 3 plays. For example, A,B,A qualifies but A,A,A does
					// not. Plays from runs that don't qualify go on to track and performer
					// detection.
					if (trackset.Count > 1 && albumplays.Count >= 3)
						historyitems.Add(new RecentItem {DataType = "album", Type = "play", Time = albumplays.Last().Time, Album = lastalbum});
					else remainingplays.AddRange(albumplays);
				}

				foreach (var play in plays)
				{
					if (!ReferenceEquals(lastalbum, play.Track.Album))
					{
						// On the first play lastalbum is null, so this flushes empty lists and
						// adds nothing.
						finishBatch();
						trackset.Clear();
						albumplays.Clear();
					}
					trackset.Add(play.Track);
					albumplays.Add(play);
					lastalbum = play.Track.Album;
				}

				// Flushes the final run, which the loop never closes.
				finishBatch();

				var trackswithrepeats = new HashSet<LibraryPlay>();

				// ToLookup keeps source order, so each track's plays stay chronological; tracks
				// played once are skipped.
				foreach (var group in remainingplays.ToLookup(x => x.Track))
				{
					var track = group.Key;
					if (group.Count() == 1) continue;

					var track_list = new List<LibraryPlay>();
					foreach (var play in group)
					{
						// Sliding 7-day window: while the new play is more than 7 days after the
						// oldest kept play, the oldest is dropped. If the window holds exactly 2
						// at that moment, a count-2 item is emitted first. E.g. days 0, 1, 9: at
						// day 9 an item for days 0–1 is emitted, then both are dropped.
						while (track_list.Count > 0 && play.Time > track_list.First().Time + TimeSpan.FromDays(7))
						{
							if (track_list.Count == 2)
							{
								historyitems.Add(new RecentItem {DataType = "track", Type = "play", Time = track_list.Last().Time, Track = track_list.Last().Track, Count = track_list.Count});
							
								trackswithrepeats.AddAll(track_list);
							}
							track_list.RemoveAt(0);
						}

						track_list.Add(play);
					}

					// Emits the window left after the last play when it still holds a repeat, with
					// its full count.
					if (track_list.Count >= 2)
					{
						historyitems.Add(new RecentItem {DataType = "track", Type = "play", Time = track_list.Last().Time, Track = track_list.Last().Track, Count = track_list.Count});

						trackswithrepeats.AddAll(track_list);
					}
				}

				// Plays already used for repeated-track items are removed; Except also keeps only
				// distinct plays, in their original order.
				remainingplays = remainingplays.Except(trackswithrepeats).ToList();

				if (remainingplays.Count >= 2)
				{
					var performersused = new HashSet<PerformerLite>();

					int startbatch = 0, endbatch = 0;

					// Each pass takes the plays within 3 days of the play at startbatch, then
					// moves the start forward by one. endbatch never moves back, and the loop ends
					// once it reaches the last play.
					while (endbatch < remainingplays.Count)
					{
						while (endbatch < remainingplays.Count && remainingplays[endbatch].Time < remainingplays[startbatch].Time + TimeSpan.FromDays(3)) ++endbatch;

						// group all plays by performer
						var performerdict = new Dictionary<PerformerLite, HashSet<TrackLite>>();

						for (int i = startbatch; i < endbatch; i++)
						{
							var track = remainingplays[i].Track;
							if (track == null) continue;

							// Collects the distinct tracks per performer in the window, skipping
							// performers that already produced an item.
							foreach (var performer in Performers(track))
							{
								if (performersused.Contains(performer)) continue;
								if (!performerdict.TryGetValue(performer, out var tracks))
									performerdict[performer] = tracks = new HashSet<TrackLite>();
								tracks.Add(track);
							}
						}

						foreach (var (performer, tracks) in performerdict)
						{
							// A performer with 5 or more distinct tracks in one window yields a
							// single item, timed at the window's first play; Add on performersused
							// stops repeats.
							if (tracks.Count >= 5 && performersused.Add(performer))
							{
								historyitems.Add(new RecentItem {DataType = "performer", Type = "play", Time = remainingplays[startbatch].Time, Performer = performer});
							}
						}

						++startbatch;
					}
				}
				
				_last_historyitems = historyitems;
				_last_statetoken = profilehistory.StateToken;

				return historyitems;
			}

			/// <summary>
			/// Yields album main performers plus performer, conductor and composer credits;
			/// duplicates are possible and only re-add the same track in the caller.
			/// </summary>
			private static IEnumerable<PerformerLite> Performers(TrackLite tl)
			{
				if (tl == null) yield break;

				foreach (var performer in tl.Album.MainPerformers) yield return performer;
				foreach (var credit in tl.Credits) if (credit.Type == CreditType.Performer || credit.Type == CreditType.Conductor || credit.Type == CreditType.Composer) yield return credit.Performer;
			}

			private void Compute()
			{
				var sw = Stopwatch.StartNew();

				// The shared list is rebuilt from scratch on every call.
				Clear();

				var precalcSortEnv = new SortEnv() { Library = _library, LanguagePreferences = _langPreferences };

				var r = new AlbumImportDateOrdering(precalcSortEnv, false);

				List<RecentItem> slist;

				// In played mode, raw items that pass Accepts are merged with history items,
				// newest first.
				if (_mode == "played")
				{
					var historyitems = GetHistoryItems();

					slist = _rawlist.Where(Accepts)
									.Concat(historyitems ?? Enumerable.Empty<RecentItem>())
									.OrderByDescending(x => x.Time)
									.ToList();
				}
				else if (_mode == "searches")
				{
					slist = _rawlist.Where(x => Accepts(x))
									.OrderByDescending(x => x.Time)
									.ToList();
				}
				else if (_mode == "added")
				{
					// Non-hidden albums are taken in the order AlbumImportDateOrdering gives,
					// limited to _maxcount, and then sorted by import date, newest first.
					slist = _library.Index.GetOrderedAlbums(r)
									.Where(a => !a.IsHidden)
									.Take(_maxcount)
									.Select(a => new RecentItem {DataType = "album", Type = "add_to_library", Time = a.ImportDate, Album = a})
									.OrderByDescending(x => x.Time)
									.ToList();
				}
				else
				{
					// Any other mode yields an empty list.
					slist = new List<RecentItem>();
				}

				var visited = new HashSet<long>();
				var visitedalbums = new HashSet<long>();
				
				var visitedchannels = new HashSet<Sooid>();
				var visitedpreviews = new HashSet<string>();
				var visitedradiolongtailsearches = new HashSet<string>();
				
				var guid = _profile.ProfileId.GuidData;
				// Having any streaming collection is treated as being logged in.
				var is_logged_in = _library.State.Metadata.StreamingContext.Collections.Count > 0;

				bool IsStreamingItemNotLoggedIn(RecentItem x)
				{
					return IsStreaming(x) && !is_logged_in;
				}

				// Drops streaming items while logged out, and library entities that lost their
				// references or are banned for this profile. It also drops deleted tags and
				// playlists, favorite items whose target is no longer a favorite, and banned
				// metadata entities.
				var goodItems = slist.Where(x => !IsStreamingItemNotLoggedIn(x)
				                                 && !(x.Album is LibraryAlbum la && (!la.HasReferences || la.GetIsBanned(guid)))
				                                 && !(x.Track is LibraryTrack lt && (!lt.HasReferences || lt.GetIsBanned(guid)))
				                                 && !(x.Performer is LibraryPerformer lp && (!lp.HasReferences || lp.GetIsBanned(guid)))
				                                 && !(x.Work is LibraryWork lw && (!lw.HasReferences || lw.GetIsBanned(guid)))
				                                 && !(x.Tag is LibraryTagDetails ltd && ltd.LibraryTag.IsDeleted)
				                                 && !(x.Playlist is Playlist preplaylist && preplaylist.IsDeleted)
				                                 && !(x.Type == "favorite" &&
				                                      ((x.Album is LibraryAlbum lk && !lk.GetIsFavorite(guid))
				                                       || (x.Track is LibraryTrack st && !st.GetIsFavorite(guid))
				                                       || (x.Performer is LibraryPerformer yt && !yt.GetIsFavorite(guid))
				                                       || (x.Work is LibraryWork wt && !wt.GetIsFavorite(guid))))
				                                 && !(x.Album is MetadataAlbumLite al && al.GetIsBanned(guid))
				                                 && !(x.Track is MetadataTrackLite tl && tl.GetIsBanned(guid))
				                                 && !(x.Performer is MetadataPerformerLite pl && pl.GetIsBanned(guid))
				                                 && !(x.Work is MetadataWorkLite wl && wl.GetIsBanned(guid)));

				foreach (var recentitem in goodItems)
				{
					// An id and its source ids share one visited set. The item is rejected if any
					// of them was seen; they are recorded only when all are new.
					bool checkvis(long id, IEnumerable<long> sourceids)
					{
						if (visited.Contains(id)) return false;
						foreach (var sid in sourceids)
							if (visited.Contains(sid))
								return false;

						visited.Add(id);
						foreach (var sid in sourceids) visited.Add(sid);

						return true;
					}

					// Checks run in order, and ids recorded by an earlier check stay recorded even
					// if a later check rejects the item.
					bool visAlbum()
					{
						if (recentitem.Album == null || (checkvis(recentitem.Album.AlbumId, recentitem.Album.GetSourceIds())))
						{
							if (recentitem.Track == null || (checkvis(recentitem.Track.TrackId, recentitem.Track.GetSourceIds())))
							{
								if (recentitem.Performer == null || (checkvis(recentitem.Performer.PerformerId, recentitem.Performer.GetSourceIds())))
								{
									if (recentitem.Work == null || (checkvis(recentitem.Work.WorkId, recentitem.Work.GetSourceIds())))
									{
										// Channels, playlists and tags share the visitedchannels
										// set; HashSet.Add returns false for an id already
										// present.
										if (recentitem.Channel == null || visitedchannels.Add(recentitem.Channel.ChannelId))
										{
											if (recentitem.Playlist == null || visitedchannels.Add(recentitem.Playlist.PlaylistId))
											{
												if (recentitem.Tag == null || visitedchannels.Add(recentitem.Tag.TagId))
												{
													if (recentitem.Text == null || visitedpreviews.Add(recentitem.Text))
													{
														if (recentitem.Genre?.Name == null || visitedradiolongtailsearches.Add(recentitem.Genre.Name))
														{
															// A track is hidden when its album or an album
															// source id was already shown. Since items arrive
															// newest first, a newer album item hides older plays
															// of its tracks.
															if (recentitem.Track != null)
															{
																if (visitedalbums.Contains(recentitem.Track.Album.AlbumId)) return false;
																if (recentitem.Track.Album.GetSourceIds().Any(visitedalbums.Contains)) return false;
															}

															if (recentitem.Album != null)
															{
																visitedalbums.Add(recentitem.Album.AlbumId);
																foreach (var sid in recentitem.Album.GetSourceIds()) visitedalbums.Add(sid);
															}

															return true;
														}
													}
												}
											}
										}
									}
								}
							}
						}

						return false;
					};

					if (!visAlbum()) continue;

					Add(recentitem);
					// Stops as soon as the list holds _maxcount items.
					if (Count == _maxcount) break;
				}
			}

			public void Update()
			{
				WriteBarrier(); Compute();
			}
		}

		internal class ListenLaterList : SharedList<ListenLaterItem>
		{
			private List<ListenLaterItem>				_rawlist;
			private readonly Profile					_profile;
			private readonly Library					_library;
			private readonly string						_mode;
			private readonly IList<string>				_langPreferences;
			private bool								_is_dirty;

			/// <summary>
			/// The chained constructor runs Compute before _langPreferences is assigned.
			/// </summary>
			public ListenLaterList(Library library, Profile profile, IList<string> langPreferences) : this(library, profile)
			{
				_langPreferences = langPreferences;
			}

			public ListenLaterList(Library library, Profile profile)
			{
				_library = library;
				_profile = profile;
				// Stored entries that cannot be realized are dropped. Duplicates are left for
				// Compute, which shows only the newest per id.
				_rawlist = _library.ProfileDb.LoadProfileListenLaterData(_profile.ProfileId.GuidData).Select(x=>_library.RealizeListenLaterItem(profile, x, true)).Where(x=>x!=null).ToList();
				Compute();
			}

			public Sooid ProfileId
			{
				get { return _profile.ProfileId; }
			}

			public bool IsDirty => _is_dirty;

			public void NotifyListenLaterItemAdded(ProfileListenLaterData data)
			{
				// Data for other profiles is ignored. The list is only marked dirty here and is
				// not rebuilt until Update.
				if (data.ProfileId != ProfileId.GuidData) return;
				var item = _library.RealizeListenLaterItem(_profile, data, true);
				if (item == null) return;
				_rawlist.Add(item);
				DedupeRawList();
				_is_dirty = true;
			}

			private static bool IsStreaming(ListenLaterItem item)
			{
				return Utils.IsServiceMedia(item.MediaId);
			}

			/// <summary>
			/// Keeps the newest item per MediaId and leaves _rawlist ordered newest first. E.g.
			/// media 42 at timestamps 5 and 9 keeps only the one at 9.
			/// </summary>
			private void DedupeRawList()
			{
				// kind of in-place dedupe (_rawlist reused later)
				var visited = new HashSet<long>();
				var sorted = _rawlist.OrderByDescending(x => x.Timestamp).ToList();
				_rawlist.Clear();
				foreach (ListenLaterItem item in sorted)
				{
					if (visited.Add(item.MediaId))
						_rawlist.Add(item);
				}
			}

			/// <summary>
			/// Rebuilds stored data from the item's profile, media id, converted state and
			/// timestamp, and realizes it again; the result may be null.
			/// </summary>
			private ListenLaterItem RerealizeItem(ListenLaterItem old_item)
			{
				// the idea is to rerealize an item which we would normally discard
				var plltu = new ProfileListenLaterData(old_item.ProfileId.GuidData, old_item.MediaId, _library.LibraryApi.ConvertListenLaterState(old_item.State), old_item.Timestamp);
				return _library.RealizeListenLaterItem(_profile, plltu, true);
			}

			public void Update()
			{
				WriteBarrier(); Compute(true);
			}

			/// <summary>
			/// Rejects library entities without references. It also rejects non-library albums or
			/// tracks that carry a library id, so only the library form of such an entity is
			/// accepted.
			/// </summary>
			internal static bool Accepts(ListenLaterItem lli)
			{
				if (lli.Album is LibraryAlbum la && !la.HasReferences) return false;
				if (lli.Track is LibraryTrack lt && !lt.HasReferences) return false;
				if (lli.Performer is LibraryPerformer lp && !lp.HasReferences) return false;
				if (lli.Work is LibraryWork lw && !lw.HasReferences) return false;

				if (lli.Album != null && !(lli.Album is LibraryAlbum) && lli.Album.LibraryAlbumId != null) return false;
				if (lli.Track != null && !(lli.Track is LibraryTrack) && lli.Track.LibraryTrackId != null) return false;
				return true;
			}

			/// <summary>
			/// The retry_missing flag lets the callback recompute once without starting another
			/// metadata fetch.
			/// </summary>
			private void Compute(bool retry_missing = true)
			{
				var sw = Stopwatch.StartNew();

				Clear();

				var slist = _rawlist.OrderByDescending(x => x.Timestamp).ToList();
				var is_logged_in = _library.State.Metadata.StreamingContext.Collections.Count > 0;

				var visited = new HashSet<long>();

				var retry_track = new List<long>();
				var retry_album = new List<long>();
				var retry_artist = new List<long>();

				foreach (var listenlateritem in slist)
				{
					// Album, track and performer ids all go into one visited set, so the newest
					// item with a given id wins.
					bool visAlbum(long id, ListenLaterItem item)
					{
						if (visited.Contains(id))
							return false;

						visited.Add(id);
						return true;
					}

					// Streaming items are skipped while logged out before their ids are recorded,
					// so an older copy can still show.
					if (IsStreaming(listenlateritem) && !is_logged_in) continue;
					if (listenlateritem.Album != null && !visAlbum(listenlateritem.Album.AlbumId, listenlateritem)) continue;
					if (listenlateritem.Track != null && !visAlbum(listenlateritem.Track.TrackId, listenlateritem)) continue;
					if (listenlateritem.Performer != null && !visAlbum(listenlateritem.Performer.PerformerId, listenlateritem)) continue;

					// Items in the None state still use up their ids in visited, hiding older
					// duplicates.
					if (listenlateritem.State == ListenLaterState.None) continue;

					// A rejected item is realized again. If that fails, its media id is queued by
					// DataType for a metadata request.
					if (!Accepts(listenlateritem))
					{
						var item = RerealizeItem(listenlateritem);
						if (item != null)
						{
							Add(item);
						}
						else
						{
							if (listenlateritem.DataType == "track") retry_track.Add(listenlateritem.MediaId);
							if (listenlateritem.DataType == "album") retry_album.Add(listenlateritem.MediaId);
							if (listenlateritem.DataType == "performer") retry_artist.Add(listenlateritem.MediaId);
						}
						continue;
					}
					Add(listenlateritem);
				}

				// Dirty is cleared once the list reflects _rawlist.
				_is_dirty = false;

				// Only missing tracks are requested. A successful result triggers one more Compute
				// with retries off.
				if (retry_missing && retry_track.Count > 0)
				{
					_library.State.Metadata.GetTrackLitesInternalPartitioned(retry_track, _library.State.Metadata.StreamingContext, null, resLite =>
					{
						if (resLite.IsSuccess) Compute(retry_missing: false);
					});
				}
			}
		}
	}
}
