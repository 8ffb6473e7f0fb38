/*
 * Builds a mobile folder-details page from a library folder location. Build wraps an async
 * delegate that loads the folder, queries its items with an optional text filter, and splits them
 * into subfolders, tracks and other files, each group becoming a JSON fragment. Tracks are also
 * emitted eleven times, once per sort order, as id lists plus ascending and descending indexes.
 * Each order pairs a comparer from ComparerFactory, which fixes the track order, with a matching
 * string sort-key function that only supplies the index labels. GetFolderItemComparerBySortBy maps
 * a sort name to the same comparers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Music;
using Zalsabex.JSONExtensions;
using Zalsabex;

namespace Eldelin.Broker.Mobile;

public static class FolderDetails
{
	/// <summary>
	/// Shared by Build, its nested sort helper and LogFolderItemList; the costly debug-only work
	/// below is gated on its IsDebugEnabled.
	/// </summary>
	private static Logger Log = new Logger("mobile/page/folderdetails", "roonmobiledebug", "zalsabex.broker.core.roonmobile_debug", null, null, null, false);

	/// <summary>
	/// The library calls happen inside the async delegate handed to Builder, not in Build itself,
	/// which returns at once with the Page wrapping that delegate.
	/// </summary>
	public static Page Build( Context cx, Broker.Api.ContentLocation contentlocation , string textfilter, BrowseSettings settings )
	{
		Log.WriteInfo("FolderDetails");
		var items= new 	Builder(
	            async delegate
	            {
					Log.WriteInfo($"GetFolder {contentlocation}");
	                var res = await cx.Api.Library.GetFolder(contentlocation.LocationId, contentlocation.RelativePath);
					Log.WriteInfo($"	result status={res.Status} value={res.Value}");

	                // A failed folder lookup aborts the page whatever the status, unlike the item
	                // query below, which tells not-found apart from other errors.
	                if (!res.IsSuccess)
	                {
	                    return new Abort();
	                }

					var folder = res.Value;
					// The query uses a default ordering; it does not decide track order in the
					// sorted fragments, since each one re-sorts with its own comparer.
					var folderItemCriteria = new FolderItemQueryCriteria
					{
						Ordering = new FolderItemQueryOrdering(),
						TextFilter = textfilter
					};
					Log.WriteInfo($"FolderItemQuery {folder} {folderItemCriteria}");
					var res3 = await cx.Api.Library.FolderItemQuery(cx.Profile.ProfileId,folder,folderItemCriteria);
					Log.WriteInfo($"	result status={res3.Status} value={res3.Value}");

					if (res3.IsSuccess)
					{
						var fragments = new List<PageItem>();
						// The using disposes the item collection when the delegate returns, and
						// the Where queries below are lazy and re-enumerate it on each use, so
						// every fragment must be built before that return.
						using var allItems = res3.Value;

						var folders = allItems.Where(x => x.IsFolder());

						var tracks = allItems.Where(x => x.IsTrack());

						var others = allItems.Where(x => x.IsNonTrackFile());

						// Each Count() and ToList() here re-runs its filter over allItems, which
						// is why the block runs only with debug logging on.
						if (Log.IsDebugEnabled)
						{
							Log.WriteDebug($"counts folderitem={allItems.Count} folders={folders.Count()} tracks={tracks.Count()} other={others.Count()}");
							LogFolderItemList(folders.ToList(), "folders");
							LogFolderItemList(tracks.ToList(), "tracks");
							LogFolderItemList(others.ToList(), "other");
						}

						Log.WriteDebug($"current folder fragment='{new JDictionary() { { "currentFolder", folder.FolderItemToApi(cx) } }}'");
						Log.WriteDebug($"folders fragment={folders.Select(x => x.FolderItemToApi(cx)).AsJList()}");
						Log.WriteDebug($"others fragment={others.Select(x => x.FolderItemToApi(cx)).AsJList()}");

						// The info and folders fragments carry Priority.First; the other-files
						// fragment keeps the default priority and reuses the "folders" key for its
						// list.
						fragments.Add(new Json("page.folderdetails.info", new JDictionary() { { "currentFolder", folder.FolderItemToApi(cx) } }, null, null, Priority.First));
						fragments.Add(new Json("page.folderdetails.folders", new JDictionary() { { "folders", folders.Select(x => x.FolderItemToApi(cx)).AsJList() } }, null, null, Priority.First));
						fragments.Add(new Json("page.folderdetails.other" ,  new JDictionary() { { "folders", others.Select(x => x.FolderItemToApi(cx)).AsJList() } }));

						// Maps mobile track id to track purely so the debug dump in DoSortedTracks
						// can print titles; it is filled only under debug logging, the only time
						// it is read. Dictionary.Add throws if two tracks yield the same id
						// string.
						var trackidtotrackdict = new Dictionary<string, TrackLite>();

						TrackLite ss;
						if (Log.IsDebugEnabled){
							foreach (var t in tracks)
							{
								t.AsTrack(out ss);
								trackidtotrackdict.Add(ss.TrackIdForMobile().TinySooidToApi(), ss);
							}
						}

						// Each call appends one fragment, so fragment order follows these lines;
						// the comparer fixes the order of track ids, while the key function only
						// labels positions for the index built from them.
						DoSortedTracks((TrackLite track) => NameSortKey(cx, settings,track),                    "page.folderdetails.tracks.sorted.name"        , IndexMode.Alpha     , NameComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => LengthSortKey(cx, settings,track),                  "page.folderdetails.tracks.sorted.length"      , IndexMode.None      , LengthComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => AlbumArtistSortKey(cx, settings,track),             "page.folderdetails.tracks.sorted.album_artist", IndexMode.Alpha     , AlbumArtistComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => AlbumTitleSortKey(cx, settings,track),              "page.folderdetails.tracks.sorted.album"       , IndexMode.Alpha     , AlbumTitleComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => FormatSortKey(cx, settings,track),                  "page.folderdetails.tracks.sorted.format"      , IndexMode.None      , FormatComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => ReleaseDateSortKey(cx, settings,track),             "page.folderdetails.tracks.sorted.release_date", IndexMode.Date      , ReleaseDateComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => DateAddedSortKey(cx, settings,track),               "page.folderdetails.tracks.sorted.date_added"  , IndexMode.Date      , DateAddedComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => DateModifiedSortKey(cx, settings,track),            "page.folderdetails.tracks.sorted.date_modified", IndexMode.Date     , DateModifiedComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => SizeSortKey(cx, settings,track),                    "page.folderdetails.tracks.sorted.size"        , IndexMode.None      , SizeComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => MostPlayedSortKey(cx, settings,track),              "page.folderdetails.tracks.sorted.most_played" , IndexMode.None      , MostPlayedComparer(cx, settings)       );
						DoSortedTracks((TrackLite track) => LastPlayedSortKey(cx, settings,track),              "page.folderdetails.tracks.sorted.last_played" , IndexMode.Date      , LastPlayedComparer(cx, settings)       );

						// Per-track file details keyed by the same id string that appears in the
						// sorted lists.
						var trackidtotrackextrainfo = new JDictionary();
						foreach (var t in tracks)
						{
							t.AsTrack(out TrackLite track);
							trackidtotrackextrainfo.Add(track.TrackIdForMobile().TinySooidToApi(), new JDictionary
							{
								["fileName"     ] = track.PathName,
								["fileSize"     ] = track.FileSize,
								["format"       ] = track.FileFormat,
								["sampleRate"   ] = track.SampleRate,
								["bitDepth"     ] = track.BitDepth,
								["channels"     ] = track.Channels,
								["loudnessRange"] = track.LoudnessRange
							});
						}

						fragments.Add(new Json("page.folderdetails.tracksExtraInfo", trackidtotrackextrainfo));
						Log.WriteDebug($"tracksExtraInfo={trackidtotrackextrainfo}");

						// Fragments in order: folder info, subfolders, other files, the eleven
						// sorted track lists, then the extra track info.
						return new Group(fragments);

						// Captures tracks, fragments and trackidtotrackdict from the enclosing
						// scope; copies the lazy tracks query to a fresh list, sorts it with the
						// comparer, and pairs each track's id with the key from cb_sortkey.
						void DoSortedTracks( Func<TrackLite, string> cb_sortkey, string fragmentType, IndexMode indexmode, IComparer<FolderItem> comparer )
						{
							var primaryTrackIdsWithSortKey  = new List<(string trackid,string sortkey)>();
							var fallbackTrackIdsWithSortKey = new List<(string trackid,string sortkey)>();

							var foldersorted = tracks.ToList();
							// List.Sort is not stable, so tracks the comparer treats as equal may
							// come out in any relative order.
							foldersorted.Sort(comparer);
							foreach (var t in foldersorted)
							{
								t.AsTrack(out TrackLite track);

								var sortinfo = (trackid : track.TrackIdForMobile().TinySooidToApi() , sortkey : cb_sortkey(track));
								primaryTrackIdsWithSortKey.Add(sortinfo);
							}

							if (Log.IsDebugEnabled)
							{
								Log.WriteDebug($"\nprimaryTrackIdsWithSortKey fragmentType={fragmentType}\n   {primaryTrackIdsWithSortKey.Select(x => $"[trackid={x.Item1}] [title={trackidtotrackdict[x.Item1].Title}] [sortkey={x.Item2}]").Join("\n   ")}" +
								               $"\nfallbackTrackIdsWithSortKey fragmentType={fragmentType}\n   {fallbackTrackIdsWithSortKey.Select(x => $"[trackid={x.Item1}] [title={trackidtotrackdict[x.Item1].Title}] [sortkey={x.Item2}]").Join("\n   ")}");
							}

							// Both indexes use keys from the same sorted pass; the descending one
							// reverses only the primary keys and then appends the fallback keys
							// unreversed, so primary keys a, b, c give c, b, a.
							// IndexHelper.MakeIndex interprets the keys according to indexmode.
							var data = new JDictionary { { "primarySort", primaryTrackIdsWithSortKey.Select(x => x.trackid).AsJList() } ,
															   {"fallbackSort"  , fallbackTrackIdsWithSortKey.Select(x => x.trackid).AsJList() } ,
															   {"ascendingIndex"    , IndexHelper.MakeIndex(primaryTrackIdsWithSortKey.Select(x => x.sortkey).Concat(fallbackTrackIdsWithSortKey.Select(x => x.sortkey)) , indexmode) } ,
															   {"descendingIndex"    , IndexHelper.MakeIndex(primaryTrackIdsWithSortKey.Select(x => x.sortkey).Reverse().Concat(fallbackTrackIdsWithSortKey.Select(x => x.sortkey)) , indexmode) }
														 };
							fragments.Add(new Json(fragmentType, data));
						}

					}
					else
					{
						// Not-found gets its own fragment; any other failure returns an error
						// fragment carrying the whole query result.
						if (res3.Status == Status.NotFound)
						{
							return new NotFound("page.not_found");
						}
						else
						{
							return new ErrorFragment("page.unexpected_error", null, null, null, res3);
						}
					}

	            } );

		return new Page("page.folderdetails", items);
	}

	/// <summary>
	/// Writes a heading line, then one tab-indented line per item using its string form.
	/// </summary>
	public static void LogFolderItemList(IList<FolderItem> l, string section)
	{
		Log.WriteDebug(section + ":");
		foreach (var i in l)
		{
			Log.WriteDebug($"\t{i}");
		}
	}

	/// <summary>
	/// Key from the track's path name through the default key helper; a null result becomes an
	/// empty string.
	/// </summary>
	static string GetTrackPathSortKey(Context cx ,BrowseSettings settings, TrackLite track)
	{
		return (KeyNameHelper.DefaultSortKey(track.PathName)) ?? "";
	}
	/// <summary>
	/// With OrderVariousArtistsAlbumsByAlbumTitle set, various-artists albums sort by their album
	/// title key instead of by performer.
	/// </summary>
	static string GetPerformedBySortKey(Context cx, BrowseSettings settings, AlbumLite album)
	{
		if (settings.OrderVariousArtistsAlbumsByAlbumTitle && album.IsVariousArtists)
			return album.AlbumSortKeyForMobile( cx, settings);
		else
			return album.AlbumPerformedBySortKeyForMobile(cx, settings);
	}
	/// <summary>
	/// Tab-separated tail shared by every track key: performer key, album performer key, disc and
	/// track, then track id. Disc and track combine as MediaNumber*1000+TrackNumber, so disc 2
	/// track 5 gives 2005 and disc 1 track 12 gives 1012, written as unpadded decimal text.
	/// </summary>
	static string FallbackSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		return
			GetPerformedBySortKey( cx, settings, track.Album) + "\t" +
			track.Album.AlbumPerformedBySortKeyForMobile(cx, settings) + "\t" +
			((track.MediaNumber * 1000) + track.TrackNumber) + "\t" +
			track.TrackIdForMobile();
	}
	/// <summary>
	/// Every track key here has the same shape: its own leading field, a newline, then the fallback
	/// tail.
	/// </summary>
	static string NameSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		return GetTrackPathSortKey(cx, settings, track) + "\n" + FallbackSortKey(cx, settings, track);

	}
	static string ReleaseDateSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		var date = ((ISortableAlbum)track.Album).GetDate(cx.GetSortEnv(settings));
		// A missing date gives an empty leading field, otherwise the date's string form; the
		// object cast lets both branches of the conditional share one type.
		return (date.HasValue ? (object)date : "") + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string DateAddedSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// AddedTime is wrapped in NullDateValue and rendered through its string form; a track with
		// no added time gets an empty leading field.
		return (track.AddedTime.HasValue ? (object)new NullDateValue(track.AddedTime.Value) : "") + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string DateModifiedSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// Same rule as the added-time key, using the modification time.
		return (track.ModificationTime.HasValue ? (object)new NullDateValue(track.ModificationTime.Value) : "") + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string LengthSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// Track length in milliseconds, written as plain decimal text.
		return ((ISortableTrack)track).LengthMs + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string MostPlayedSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// Play count for the current profile only; zero becomes an empty field, while a count of 7
		// gives "7", a newline, then the tail.
		var n= track.PlayInfo[cx.Profile].PlayCount;

		string s = (n == 0 ? "" : n.ToString());
		return s + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string FormatSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// Leading field is the quality text from GetQuality with both flags false.
		return ((ISortableTrack)track).GetQuality(false, false) + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string SizeSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// File size written as plain decimal text.
		return track.FileSize + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string LastPlayedSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// Last play is resolved with the sort environment built from settings; no recorded play
		// gives an empty leading field.
		var lastPlay= ((ISortableTrack)track).GetLastPlay(cx.GetSortEnv(settings));

		string sortkey_n = lastPlay.HasValue ? new NullDateValue(lastPlay.Value).ToString() : "";
		return sortkey_n + "\n" + FallbackSortKey(cx, settings, track);
	}
	static string AlbumTitleSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		// Leading field is the album's title sort key.
		return track.Album.AlbumSortKeyForMobile(cx, settings) + "\n" + FallbackSortKey(cx, settings, track);
	}

	/// <summary>
	/// An empty performer, or one starting with "Unknown" under a case-sensitive ordinal check,
	/// yields an empty leading field; otherwise the performer key follows the various-artists rule
	/// of GetPerformedBySortKey.
	/// </summary>
	static string AlbumArtistSortKey(Context cx, BrowseSettings settings, TrackLite track)
	{
		return
			(
				!string.IsNullOrEmpty(track.Album.PerformedBy) && !track.Album.PerformedBy.StartsWith("Unknown", StringComparison.Ordinal)
				? 
				    GetPerformedBySortKey(cx,settings,track.Album)
				: ""
			)
			+ "\n" +
			FallbackSortKey(cx, settings, track);
	}

	/// <summary>
	/// Every named comparer below passes Ascending, so only ascending track lists are sent;
	/// descending views come from the reversed keys in each fragment's descending index.
	/// </summary>
	public static IComparer<FolderItem> GetFolderItemComparer(Context cx, BrowseSettings settings, FolderItemOrdering ordering, OrderingDirection direction)
	{
		return ComparerFactory.CreateFolderItemComparer(cx.GetSortEnv(settings), ordering, direction);
	}
	static IComparer<FolderItem> NameComparer( Context cx, BrowseSettings settings )
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.Name, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> LengthComparer(Context cx, BrowseSettings settings)
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.Length, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> AlbumArtistComparer(Context cx, BrowseSettings settings)
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.AlbumArtist, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> AlbumTitleComparer(Context cx, BrowseSettings settings )
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.Album, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> FormatComparer(Context cx, BrowseSettings settings )
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.Format, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> ReleaseDateComparer(Context cx, BrowseSettings settings )
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.ReleaseDate, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> DateAddedComparer(Context cx, BrowseSettings settings )
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.DateAdded, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> DateModifiedComparer(Context cx, BrowseSettings settings)
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.DateModified, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> SizeComparer(Context cx ,BrowseSettings settings )
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.Size, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> MostPlayedComparer(Context cx, BrowseSettings settings)
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.MostPlayed, OrderingDirection.Ascending);
	}
	static IComparer<FolderItem> LastPlayedComparer(Context cx, BrowseSettings settings)
	{
		return GetFolderItemComparer(cx, settings, FolderItemOrdering.Lastplayed, OrderingDirection.Ascending);
	}

	/// <summary>
	/// Names match the suffixes of the sorted fragment types in Build; an unknown or null sortBy
	/// falls to the default case and gets name ordering.
	/// </summary>
	public static IComparer<FolderItem> GetFolderItemComparerBySortBy(Context cx, BrowseSettings settings, String sortBy)
	{
		switch (sortBy)
		{
			case "name":			return  NameComparer(cx, settings ) ;
			case "length":			return  LengthComparer(cx, settings ) ;
			case "album_artist":	return  AlbumArtistComparer(cx, settings ) ;
			case "album":			return  AlbumTitleComparer(cx, settings ) ;
			case "format":			return  FormatComparer(cx, settings ) ;
			case "release_date":	return  ReleaseDateComparer(cx, settings ) ;
			case "date_added":		return  DateAddedComparer(cx, settings ) ;
			case "date_modified":	return  DateModifiedComparer(cx, settings ) ;
			case "size":			return  SizeComparer(cx, settings ) ;
			case "most_played":		return  MostPlayedComparer(cx, settings ) ;
			case "last_played":		return  LastPlayedComparer(cx, settings ) ;
			default:				return  NameComparer(cx, settings ) ;
		}
	}
}
