/*
 * Builds the mobile folder-details page. A single asynchronous builder looks up a content location
 * as a folder, queries that folder's items with an optional text filter, and splits them into
 * subfolders, tracks and other files. It emits JSON fragments for the current folder, the
 * subfolders, the other files, one fragment per track ordering, and per-track file details, all
 * returned as one group. Each ordering pairs a comparer from the shared comparer factory with a
 * string sort key, made of a primary field plus a common fallback key. Those keys feed the indexes
 * that each ordering fragment carries. GetFolderItemComparerBySortBy returns the same comparers by
 * name.
 */
using Base;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
	using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
	public static class FolderDetails
	{
		/// <summary>
		/// Build checks IsDebugEnabled on this logger and builds its debug-only lists, counts and
		/// the track dictionary only when that returns true.
		/// </summary>
		private static readonly Logger Log = new Logger("mobile/page/folderdetails", "roonmobiledebug", Bits.Gate("zalsabex.broker.core.roonmobile_debug"));
		/// <summary>
		/// Returns the page at once. The lookups run only when the page's Builder delegate is
		/// invoked, using the cx, contentlocation, textfilter and settings captured from this call.
		/// </summary>
		public static Page Build(Context cx, ContentLocation contentlocation, string textfilter, BrowseSettings settings) 
		{
			Log.WriteInfo("FolderDetails");

			return new Page("page.folderdetails",
			[
				new Builder(async () =>
				{
					Log.WriteInfo($"GetFolder {contentlocation}");
					// Any failure of the folder lookup yields Abort, while the item query below
					// separates NotFound from other errors.
					var result = await ((Api.Broker)cx.Api).Library.GetFolder(contentlocation.LocationId, contentlocation.RelativePath);
					Log.WriteInfo($"\tresult status={result.Status} value={result.Value}");
					if (!result.IsSuccess)
						return new Abort();

					var folder = result.Value;
					// Track order in the output is recomputed below for each ordering, whereas
					// subfolders and other files keep the order this query returns them in.
					var criteria = new FolderItemQueryCriteria { Ordering = new FolderItemQueryOrdering(), TextFilter = textfilter };
					Log.WriteInfo($"FolderItemQuery {folder} {criteria}");
					var queryResult = await ((Api.Broker)cx.Api).Library.FolderItemQuery(cx.Profile.ProfileId, folder, criteria);
					Log.WriteInfo($"\tresult status={queryResult.Status} value={queryResult.Value}");
					if (!queryResult.IsSuccess)
					{
						if (queryResult.Status == Status.NotFound)
							return new NotFound("page.not_found", null, null, null, null);
						return new ErrorFragment("page.unexpected_error", null, null, null, queryResult);
					}

					var fragments = new List<PageItem>();
					// The query result is disposed when this block ends, so every fragment that
					// reads items, including the deferred queries below, has to be built inside
					// it.
					using (var items = queryResult.Value)
					{
						// These are deferred LINQ queries, not lists: each Count, Select or ToList
						// enumerates items again.
						var folders = items.Where(x => x.IsFolder());
						var tracks = items.Where(x => x.IsTrack());
						var others = items.Where(x => x.IsNonTrackFile());
						if (Log.IsDebugEnabled)
						{
							Log.WriteDebug($"counts folderitem={((IReadOnlyCollection<FolderItem>)items).Count} folders={folders.Count()} tracks={tracks.Count()} other={others.Count()}");
							LogFolderItemList(folders.ToList(), "folders");
							LogFolderItemList(tracks.ToList(), "tracks");
							LogFolderItemList(others.ToList(), "other");
						}

						// The info and subfolder fragments get Priority.First, while every later
						// fragment passes a null priority.
						fragments.Add(new Json("page.folderdetails.info", new JDictionary { { "currentFolder", folder.FolderItemToApi(cx) } }, null, null, Priority.First));
						var currentFolderFragment = new JDictionary { { "currentFolder", folder.FolderItemToApi(cx) } };
						Log.WriteDebug($"current folder fragment='{currentFolderFragment}");

						fragments.Add(new Json("page.folderdetails.folders", new JDictionary { { "folders", folders.Select(x => x.FolderItemToApi(cx)).AsJList() } }, null, null, Priority.First));
						Log.WriteDebug($"folders fragment={folders.Select(x => x.FolderItemToApi(cx)).AsJList()}");

						// Non-track files go out under the key "folders", the same key the
						// subfolder fragment uses, so the fragment type is what distinguishes
						// them.
						fragments.Add(new Json("page.folderdetails.other", new JDictionary { { "folders", others.Select(x => x.FolderItemToApi(cx)).AsJList() } }, null, null, null));
						Log.WriteDebug($"others fragment={others.Select(x => x.FolderItemToApi(cx)).AsJList()}");

						// This maps API track id to track and is read only by the debug output in
						// sortAppendCommon to print titles, which is why it is filled only when
						// debug is enabled. Dictionary.Add throws if two tracks produce the same
						// id.
						var trackidtotrackdict = new Dictionary<string, TrackLite>();
						if (Log.IsDebugEnabled)
						{
							foreach (var item in tracks)
							{
								item.AsTrack(out var track);
								trackidtotrackdict.Add(track.TrackIdForMobile().TinySooidToApi(), track);
							}
						}

						// Appends one ordering fragment. It sorts a copy of the tracks with
						// comparer, records each track's API id with the key from cb_sortkey in
						// that sorted order, and turns the keys into ascending and descending
						// indexes using indexmode. The comparer alone decides the order, while the
						// key only labels each position for the index.
						void sortAppendCommon(Func<TrackLite, string> cb_sortkey, string fragmentType, IndexMode indexmode, IComparer<FolderItem> comparer)
						{
							var siblingTracklistPrimarySort = new List<(string trackid, string sortkey)>();
							var siblingTracklistFallbackSort = new List<(string trackid, string sortkey)>();
							// ToList makes a copy, so sorting it leaves the tracks query untouched
							// and each call starts from the query's own order. List.Sort is not
							// stable, so tracks the comparer ranks equal may come out in either
							// order.
							var tracklist = tracks.ToList();
							tracklist.Sort(comparer);
							foreach (var item in tracklist)
							{
								item.AsTrack(out var track);
								var trackid = track.TrackIdForMobile().TinySooidToApi();
								var primarySortKey = cb_sortkey(track);
								siblingTracklistPrimarySort.Add((trackid, primarySortKey));
							}

							if (Log.IsDebugEnabled)
							{
								Log.WriteDebug(
									$"\nprimaryTrackIdsWithSortKey fragmentType={fragmentType}\n   {siblingTracklistPrimarySort.Select(x => $"[trackid={x.trackid}] [title={trackidtotrackdict[x.trackid].Title}] [sortkey={x.sortkey}]").Join("\n   ")}" + 
									$"\nfallbackTrackIdsWithSortKey fragmentType={fragmentType}\n   {siblingTracklistFallbackSort.Select(x => $"[trackid={x.trackid}] [title={trackidtotrackdict[x.trackid].Title}] [sortkey={x.sortkey}]").Join("\n   ")}"
								);
							}

							// The descending index reverses only the primary keys and then appends
							// the fallback keys unchanged, so fallback entries stay at the end in
							// both directions.
							var data = new JDictionary {
								{ "primarySort", siblingTracklistPrimarySort.Select(x => x.trackid).AsJList() },
								{ "fallbackSort", siblingTracklistFallbackSort.Select(x => x.trackid).AsJList() },
								{ "ascendingIndex", IndexHelper.MakeIndex(siblingTracklistPrimarySort.Select(x => x.sortkey)
									.Concat(siblingTracklistFallbackSort.Select(x => x.sortkey)),
									indexmode)},
								{ "descendingIndex", IndexHelper.MakeIndex(siblingTracklistPrimarySort.Select(x => x.sortkey)
									.Reverse()
									.Concat(siblingTracklistFallbackSort.Select(x => x.sortkey)),
									indexmode)},
							};
							fragments.Add(new Json(fragmentType, data, null, null, null));
						}

						// Each fragment type suffix here matches a sortBy name accepted by
						// GetFolderItemComparerBySortBy. Name, album artist and album use
						// alphabetic indexes and the date fields use date indexes. Length, format,
						// size and play count get no index.
						sortAppendCommon(x => NameSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.name", IndexMode.Alpha, NameComparer(cx, settings));
						sortAppendCommon(x => LengthSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.length", IndexMode.None, LengthComparer(cx, settings));
						sortAppendCommon(x => AlbumArtistSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.album_artist", IndexMode.Alpha, AlbumArtistComparer(cx, settings));
						sortAppendCommon(x => AlbumTitleSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.album", IndexMode.Alpha, AlbumTitleComparer(cx, settings));
						sortAppendCommon(x => FormatSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.format", IndexMode.None, FormatComparer(cx, settings));
						sortAppendCommon(x => ReleaseDateSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.release_date", IndexMode.Date, ReleaseDateComparer(cx, settings));
						sortAppendCommon(x => DateAddedSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.date_added", IndexMode.Date, DateAddedComparer(cx, settings));
						sortAppendCommon(x => DateModifiedSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.date_modified", IndexMode.Date, DateModifiedComparer(cx, settings));
						sortAppendCommon(x => SizeSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.size", IndexMode.None, SizeComparer(cx, settings));
						sortAppendCommon(x => MostPlayedSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.most_played", IndexMode.None, MostPlayedComparer(cx, settings));
						sortAppendCommon(x => LastPlayedSortKey(cx, settings, x), "page.folderdetails.tracks.sorted.last_played", IndexMode.Date, LastPlayedComparer(cx, settings));

						// Extra file details are keyed by the same API track id used in the sort
						// fragments.
						var tracksExtraInfo = new JDictionary();
						foreach (var item in tracks)
						{
							item.AsTrack(out var track);
							tracksExtraInfo.Add(track.TrackIdForMobile().TinySooidToApi(), new JDictionary {
								{ "fileName", track.PathName },
								{ "fileSize", track.FileSize },
								{ "format", track.FileFormat },
								{ "sampleRate", track.SampleRate },
								{ "bitDepth", track.BitDepth },
								{ "channels", track.Channels },
								{ "loudnessRange", track.LoudnessRange },
							});
						}
						fragments.Add(new Json("page.folderdetails.tracksExtraInfo", tracksExtraInfo, null, null, null));
						Log.WriteDebug($"tracksExtraInfo={tracksExtraInfo}");
						return new Group(fragments, null);
					}
				}, null, null),
			], null);
		}

		/// <summary>
		/// Writes the section name, then one tab-indented line per item. Build calls this only when
		/// debug is enabled.
		/// </summary>
		public static void LogFolderItemList(IList<FolderItem> l, string section)
		{
			Log.WriteDebug(section + ":");
			foreach (var f in l ) Log.WriteDebug($"\t{f}");	
		}

		/// <summary>
		/// A null key from DefaultSortKey becomes empty, so a track whose path yields no key gets a
		/// name key that is just the newline and the fallback key.
		/// </summary>
		private static string GetTrackPathSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			return KeyNameHelper.DefaultSortKey(track.PathName, false) ?? "";
		}
		private static string GetPerformedBySortKey(Context cx, BrowseSettings settings, AlbumLite album)
		{
			// We want to avoid having sort all albums assigned to "Various Artists"
			// to the top of artist sorts, so if the setting is enabled we will fake 
			// them sorting like their album title.
			if (settings.OrderVariousArtistsAlbumsByAlbumTitle && album.IsVariousArtists)
				return album.AlbumSortKeyForMobile(cx, settings);
			return album.AlbumPerformedBySortKeyForMobile(cx, settings);
		}
		// fall back for when the primary sort key is common (identical for all siblings in tracklist)
		private static string FallbackSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// Joins four tab-separated fields: the key from GetPerformedBySortKey, the album's own
			// performed-by key, a combined disc and track number, and the track id. For disc 2,
			// track 5 the third field is 2 * 1000 + 5 = 2005, which keeps discs apart as long as
			// track numbers stay below 1000.
			return 
				$"{GetPerformedBySortKey(cx, settings, track.Album)}\t" +
				$"{track.Album.AlbumPerformedBySortKeyForMobile(cx, settings)}\t" +
				$"{(track.MediaNumber * 1000 + track.TrackNumber)}\t" +
				$"{track.TrackIdForMobile()}";
		}
		// KEEP IN SYNC: NameSortKey
		private static string NameSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// Every sort key below follows this shape: primary field, a newline, then the fallback
			// key. A missing value leaves the primary field empty rather than omitting the
			// separator.
			return 
				GetTrackPathSortKey(cx, settings, track) + "\n" +
				FallbackSortKey(cx, settings, track);
		}
		// KEEP IN SYNC: ReleaseDateSortKeyExpr
		private static string ReleaseDateSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// A nullable that has a value is boxed as the date itself and formatted that way,
			// while a missing date gives an empty primary field.
			var date = ((ISortableAlbum)track.Album).GetDate(cx.GetSortEnv(settings));
			return 
				$"{(date.HasValue ? (object)date : "")}\n" +
				$"{FallbackSortKey(cx, settings, track)}"; 
		}

		// KEEP IN SYNC: DateAddedSortKeyExpr
		private static string DateAddedSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// A missing added time gives an empty primary field. Otherwise the time is wrapped in
			// NullDateValue and formatted through interpolation.
			return 
				$"{(track.AddedTime != null ? (object)new NullDateValue(track.AddedTime.Value) : "") }\n" +
				$"{FallbackSortKey(cx, settings, track)}"; 
		}

		// KEEP IN SYNC: DateModifiedSortKeyExpr
		private static string DateModifiedSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			return 
				$"{(track.ModificationTime != null ? (object)new NullDateValue(track.ModificationTime.Value) : "")}\n" +
				$"{FallbackSortKey(cx, settings, track)}"; 
		}

		// KEEP IN SYNC: LengthSortKeyExpr
		private static string LengthSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			return 
				$"{((ISortableTrack)track).LengthMs}\n" +
				$"{FallbackSortKey(cx, settings, track)}";
		}

		// KEEP IN SYNC: MostPlayedSortKeyExpr
		private static string MostPlayedSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// Play count is read for the current profile. A count of zero gives an empty primary
			// field rather than "0", so unplayed tracks are labelled the same way missing values
			// are in the other keys.
			var count = track.PlayInfo[cx.Profile].PlayCount;
			return 
				$"{(count == 0 ? "" : count.ToString())}\n" +
				$"{FallbackSortKey(cx, settings, track)}";
		}

		// KEEP IN SYNC: FormatSortKeyExpr
		private static string FormatSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// The format field is the track's quality value with both flags passed as false,
			// formatted through interpolation.
			return 
				$"{((ISortableTrack)track).GetQuality(false, false)}\n" +
				$"{FallbackSortKey(cx, settings, track)}"; 
		}

		// KEEP IN SYNC: SizeSortKeyExpr
		private static string SizeSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			return 
				$"{track.FileSize}\n" +
				$"{FallbackSortKey(cx, settings, track)}";
		}

		// KEEP IN SYNC: LastPlayedSortKeyExpr
		private static string LastPlayedSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// A null last play gives an empty primary field. Otherwise the value goes through
			// NullDateValue, as in the date-added key.
			var lastPlay = ((ISortableTrack)track).GetLastPlay(cx.GetSortEnv(settings));
			return 
				$"{(lastPlay != null ? new NullDateValue(lastPlay.Value).ToString() : "")}\n" +
				$"{FallbackSortKey(cx, settings, track)}"; 
		}

		// KEEP IN SYNC: AlbumTitleSortKeyExpr
		private static string AlbumTitleSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			return 
				$"{track.Album.AlbumSortKeyForMobile(cx, settings)}\n" +
				$"{FallbackSortKey(cx, settings, track)}"; 
		}

		// KEEP IN SYNC: AlbumArtistSortKeyExpr
		private static string AlbumArtistSortKey(Context cx, BrowseSettings settings, TrackLite track)
		{
			// The album artist field is empty when PerformedBy is null, empty, or starts with
			// "Unknown", compared ordinally and so case-sensitively. Otherwise
			// GetPerformedBySortKey applies the Various Artists setting.
			return 
				$"{(!string.IsNullOrEmpty(track.Album.PerformedBy) && !track.Album.PerformedBy.StartsWith("Unknown", StringComparison.Ordinal) ? GetPerformedBySortKey(cx, settings, track.Album) : "")}\n" +
				$"{FallbackSortKey(cx, settings, track)}";
		}

		public static IComparer<FolderItem> GetFolderItemComparer(Context cx, BrowseSettings settings, FolderItemOrdering ordering, OrderingDirection direction)
		{
			// Every comparer here comes from ComparerFactory with the sort environment derived
			// from settings, the same settings that several key builders read through GetSortEnv.
			return ComparerFactory.CreateFolderItemComparer(cx.GetSortEnv(settings), ordering, direction);
		}
		/// <summary>
		/// Every helper below fixes the direction to Ascending. The descending view in Build comes
		/// from reversing the index keys, not from a descending comparer.
		/// </summary>
		private static IComparer<FolderItem> NameComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.Name, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> LengthComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.TrackLength, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> AlbumArtistComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.AlbumPerformedBy, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> AlbumTitleComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.AlbumTitle, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> FormatComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.Format, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> ReleaseDateComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.Date, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> DateAddedComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.DateAdded, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> DateModifiedComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.DateModified, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> SizeComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.Size, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> MostPlayedComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.PlayCount, OrderingDirection.Ascending); }
		private static IComparer<FolderItem> LastPlayedComparer(Context cx, BrowseSettings settings) { return GetFolderItemComparer(cx, settings, FolderItemOrdering.LastPlayed, OrderingDirection.Ascending); }
		public static IComparer<FolderItem> GetFolderItemComparerBySortBy(Context cx, BrowseSettings settings, string sortBy)
		{
			// Accepts the same names as the fragment type suffixes in Build, matched exactly and
			// case-sensitively. A null or unknown sortBy matches no case and falls through to the
			// name comparer.
			switch (sortBy)
			{
				case "name": return NameComparer(cx, settings);
				case "length": return LengthComparer(cx, settings);
				case "album_artist": return AlbumArtistComparer(cx, settings);
				case "album": return AlbumTitleComparer(cx, settings);
				case "format": return FormatComparer(cx, settings);
				case "release_date": return ReleaseDateComparer(cx, settings);
				case "date_added": return DateAddedComparer(cx, settings);
				case "date_modified": return DateModifiedComparer(cx, settings);
				case "size": return SizeComparer(cx, settings);
				case "most_played": return MostPlayedComparer(cx, settings);
				case "last_played": return LastPlayedComparer(cx, settings);
			}
			// unknown, default to name
			return NameComparer(cx, settings);
		}
	}
}
