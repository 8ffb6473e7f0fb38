/*
 * Extension methods that turn the music library's objects into the shapes the home, discover and
 * browse features need. The Get*Featured* helpers wrap library items, and for albums and
 * performers they add link-stripped, length-capped text from the library database. The credit
 * helpers walk album and track credits, plus the composers of performed works, to build sets of
 * performers by role. The ToBROWSE family, LoadBrowser* and GetBrowserQuality convert library
 * items, filter specs and id lists to and from the browse service proxy types, using TinySooid to
 * turn numeric source ids into string ids. Two static tables built once at class initialization
 * back CreditTypeName and the synthetic composer credits used by AnyCredit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Metadata.Credits;
using Eldelin.Broker.Music;
using CreditType = Zalsabex.Broker.Api.CreditType;

namespace Zalsabex.Broker.Music
{
	public static class Extensions
	{
		/// <summary>
		/// True when any of the bits in flags is set on the object, not only when all are. If flags
		/// is A|B and the object has only B set, the result is still true.
		/// </summary>
		public static bool IsDirty(this LibraryObject obj, DirtyFlag flags)
		{
			return (obj.DirtyFlags & flags) != 0;
		}

		/// <summary>
		/// Cuts s to at most n characters. "abcdef".Limit(4) gives "abcd", and "abc".Limit(4) gives
		/// "abc" unchanged. s must not be null, because Length is read directly.
		/// </summary>
		public static string Limit(this string s, int n)
		{
			return (s.Length >= n) ? s.Substring(0, n) : s;
		}

		/// <summary>
		/// Looks up the genre by name and pairs it with the image that genre2.GetImage picks from
		/// the library. The overload below does the same lookup for the home page parameters.
		/// </summary>
		public static FeaturedGenre GetFeaturedGenre(this Library library, GetDiscoverDataParameters p, string genre)
		{
			LibraryGenre genre2 = library.GetGenre(genre);
			var image = genre2.GetImage(library);
			return new FeaturedGenre
			{
				Genre = genre2,
				Image = image
			};
		}

		public static FeaturedGenre GetFeaturedGenre(this Library library, GetHomeDataParameters p, string genre)
		{
			LibraryGenre genre2 = library.GetGenre(genre);
			var image = genre2.GetImage(library);
			return new FeaturedGenre
			{
				Genre = genre2,
				Image = image
			};
		}

		/// <summary>
		/// Review stays null unless skipreview is false, the database has data for this album id,
		/// and that data carries a review. The review text has its links stripped and is then
		/// capped at 400 characters. Because of short-circuiting, skipreview = true also skips the
		/// database lookup entirely.
		/// </summary>
		public static FeaturedAlbum GetFeaturedAlbum(this Library library, AlbumLite album, bool skipreview = false)
		{
			string review = null;
			AlbumData data;
			if (!skipreview && library.Database.TryGetValue(((AlbumBase)album).AlbumId, out data, true) && !object.ReferenceEquals(data.Review, null))
			{
				review = LibraryUtils.StripLinks(data.Review.Text).Limit(400);
			}
			return new FeaturedAlbum
			{
				Album = album,
				Review = review
			};
		}

		public static FeaturedTrack GetFeaturedTrack(this Library library, TrackLite track)
		{
			return new FeaturedTrack
			{
				Track = track
			};
		}

		/// <summary>
		/// Each biography is filled in on its own, so a performer can have one, both or neither.
		/// Both are link-stripped and capped at 400 characters, the same way as album reviews.
		/// </summary>
		public static FeaturedPerformer GetFeaturedPerformer(this Library library, PerformerLite performer)
		{
			string biography = null;
			string classicalbiography = null;
			PerformerData data;
			if (library.Database.TryGetValue(((PerformerBase)performer).PerformerId, out data, true))
			{
				if (!object.ReferenceEquals(data.Biography, null))
				{
					biography = LibraryUtils.StripLinks(data.Biography.Text).Limit(400);
				}
				if (!object.ReferenceEquals(data.ClassicalBiography, null))
				{
					classicalbiography = LibraryUtils.StripLinks(data.ClassicalBiography.Text).Limit(400);
				}
			}
			return new FeaturedPerformer
			{
				Performer = performer,
				Biography = biography,
				ClassicalBiography = classicalbiography
			};
		}

		public static FeaturedWork GetFeaturedWork(this Library library, WorkLite work)
		{
			return new FeaturedWork
			{
				Work = work
			};
		}

		/// <summary>
		/// Takes the first date that is set, in the order original release, recording start,
		/// recording end, release. The result is null only when all four are null.
		/// </summary>
		public static NullDate DefaultDate(this AlbumLite album)
		{
			return album.OriginalReleaseDate ?? album.RecordingStartDate ?? album.RecordingEndDate ?? album.ReleaseDate;
		}

		/// <summary>
		/// Parses the raw tag multimap through MusicTags, with no second argument, and copies the
		/// parsed fields. The release date is converted to a NullDate.
		/// </summary>
		public static FileMetadata ToFileMetadata(this MultiDictionary<string, string> rawtags)
		{
			MusicTags m = new MusicTags(rawtags, null);
			return new FileMetadata
			{
				AlbumMainPerformer = m.AlbumArtist,
				TrackMainPerformer = m.Artist,
				AlbumTitle = m.Album,
				Title = m.Title,
				TrackNumber = m.TrackNumber,
				MediaNumber = m.MediaNumber,
				TrackNumberFromFilename = m.TrackNumberFromFilename,
				MediaNumberFromFilename = m.MediaNumberFromFilename,
				Date = m.ReleaseDate.ToNullDate()
			};
		}

		/// <summary>
		/// Lazily yields each input genre followed by any of its ancestors not yet seen, nearest
		/// parent first. Each genre appears once. For inputs [B (parent A), A, C (parent A)] the
		/// output is B, A, C. The Parent chain must end in null, or the inner loop never stops.
		/// </summary>
		public static IEnumerable<LibraryGenre> WithAncestry(this IEnumerable<LibraryGenre> genres)
		{
			// Shared across the whole enumeration, so a parent reached through an earlier genre is
			// not yielded again.
			HashSet<LibraryGenre> visited = new HashSet<LibraryGenre>();
			foreach (LibraryGenre g in genres)
			{
				if (visited.Add(g))
				{
					yield return g;
				}
				for (LibraryGenre parent = g.Parent; parent != null; parent = parent.Parent)
				{
					if (visited.Add(parent))
					{
						yield return parent;
					}
				}
			}
		}

		/// <summary>
		/// Collects production credits whose role CreditUtil counts as notable, from the album's
		/// own credits and then from every track. Name-only performers are left out. The set
		/// removes duplicates when one person is credited on several tracks.
		/// </summary>
		public static HashSet<LibraryPerformer> GetProduction(this LibraryAlbum album)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in album.Credits)
			{
				if (credit.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(credit.Role.Name) && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			foreach (LibraryTrack track in album.Tracks)
			{
				foreach (LibraryCredit credit2 in track.Credits)
				{
					if (credit2.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(credit2.Role.Name) && !credit2.Performer.IsNameOnly)
					{
						set.Add(credit2.Performer);
					}
				}
			}
			return set;
		}

		/// <summary>
		/// Collects conductors, performers, main performers and ensembles credited on the album or
		/// on any of its tracks, leaving out name-only performers.
		/// </summary>
		public static HashSet<LibraryPerformer> GetPerformers(this LibraryAlbum album)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in album.Credits)
			{
				if ((credit.Type == CreditType.Conductor || credit.Type == CreditType.Performer || credit.Type == CreditType.MainPerformer || credit.Type == CreditType.Ensemble) && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			foreach (LibraryTrack track in album.Tracks)
			{
				foreach (LibraryCredit credit2 in track.Credits)
				{
					if ((credit2.Type == CreditType.Conductor || credit2.Type == CreditType.Performer || credit2.Type == CreditType.MainPerformer || credit2.Type == CreditType.Ensemble) && !credit2.Performer.IsNameOnly)
					{
						set.Add(credit2.Performer);
					}
				}
			}
			return set;
		}

		public static HashSet<LibraryPerformer> GetConductors(this LibraryAlbum album)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in album.Credits)
			{
				if (credit.Type == CreditType.Conductor && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			foreach (LibraryTrack track in album.Tracks)
			{
				foreach (LibraryCredit credit2 in track.Credits)
				{
					if (credit2.Type == CreditType.Conductor && !credit2.Performer.IsNameOnly)
					{
						set.Add(credit2.Performer);
					}
				}
			}
			return set;
		}

		/// <summary>
		/// Besides album and track composer credits, this adds the composers of the work each track
		/// performs, when the track has a performance. Name-only composers are skipped in both
		/// places.
		/// </summary>
		public static HashSet<LibraryPerformer> GetComposers(this LibraryAlbum album)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in album.Credits)
			{
				if (credit.Type == CreditType.Composer && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			foreach (LibraryTrack track in album.Tracks)
			{
				foreach (LibraryCredit credit2 in track.Credits)
				{
					if (credit2.Type == CreditType.Composer && !credit2.Performer.IsNameOnly)
					{
						set.Add(credit2.Performer);
					}
				}
				if (!object.ReferenceEquals(track.Performance, null))
				{
					foreach (LibraryPerformer performer in track.Performance.Work.Composers)
					{
						if (!performer.IsNameOnly)
						{
							set.Add(performer);
						}
					}
				}
			}
			return set;
		}

		/// <summary>
		/// Single-track form of the album version: only this track's notable production credits
		/// count.
		/// </summary>
		public static HashSet<LibraryPerformer> GetProduction(this LibraryTrack track)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in track.Credits)
			{
				if (credit.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(credit.Role.Name) && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			return set;
		}

		/// <summary>
		/// Unlike the other credit helpers, this also adds every main performer of the track's
		/// album. Those are added without the IsNameOnly check that the track's own credits go
		/// through.
		/// </summary>
		public static HashSet<LibraryPerformer> GetPerformers(this LibraryTrack track)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in track.Credits)
			{
				if ((credit.Type == CreditType.Conductor || credit.Type == CreditType.Performer || credit.Type == CreditType.MainPerformer || credit.Type == CreditType.Ensemble) && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			foreach (LibraryPerformer main_performer in track.Album.MainPerformers)
			{
				set.Add(main_performer);
			}
			return set;
		}

		public static HashSet<LibraryPerformer> GetConductors(this LibraryTrack track)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in track.Credits)
			{
				if (credit.Type == CreditType.Conductor && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			return set;
		}

		/// <summary>
		/// Track composer credits plus the composers of the performed work, when there is a
		/// performance. Name-only performers are skipped in both.
		/// </summary>
		public static HashSet<LibraryPerformer> GetComposers(this LibraryTrack track)
		{
			HashSet<LibraryPerformer> set = new HashSet<LibraryPerformer>();
			foreach (LibraryCredit credit in track.Credits)
			{
				if (credit.Type == CreditType.Composer && !credit.Performer.IsNameOnly)
				{
					set.Add(credit.Performer);
				}
			}
			if (!object.ReferenceEquals(track.Performance, null))
			{
				foreach (LibraryPerformer performer in track.Performance.Work.Composers)
				{
					if (!performer.IsNameOnly)
					{
						set.Add(performer);
					}
				}
			}
			return set;
		}

		internal static TagItemKey ToTagItemKey(this MusicDb.TagItem item)
		{
			return new TagItemKey(item);
		}

		/// <summary>
		/// Each of these id converters works only when the runtime object implements the matching
		/// IToPersistentId interface. Any other implementation of the Lite type ends in
		/// NotImplementedException.
		/// </summary>
		public static TinyPersistentAlbumId ToTinyPersistentId(this AlbumLite album)
		{
			if (album is IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId> x)
			{
				return x.ToTinyPersistentId();
			}
			throw new NotImplementedException();
		}

		public static PersistentAlbumId ToPersistentId(this AlbumLite album)
		{
			if (album is IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId> x)
			{
				return x.ToPersistentId();
			}
			throw new NotImplementedException();
		}

		public static TinyPersistentTrackId ToTinyPersistentId(this TrackLite track)
		{
			if (track is IToPersistentId<PersistentTrackId, TinyPersistentTrackId> x)
			{
				return x.ToTinyPersistentId();
			}
			throw new NotImplementedException();
		}

		public static PersistentTrackId ToPersistentId(this TrackLite track)
		{
			if (track is IToPersistentId<PersistentTrackId, TinyPersistentTrackId> x)
			{
				return x.ToPersistentId();
			}
			throw new NotImplementedException();
		}

		public static TinyPersistentWorkId ToTinyPersistentId(this WorkLite work)
		{
			if (work is IToPersistentId<PersistentWorkId, TinyPersistentWorkId> x)
			{
				return x.ToTinyPersistentId();
			}
			throw new NotImplementedException();
		}

		public static PersistentWorkId ToPersistentId(this WorkLite work)
		{
			if (work is IToPersistentId<PersistentWorkId, TinyPersistentWorkId> x)
			{
				return x.ToPersistentId();
			}
			throw new NotImplementedException();
		}

		public static TinyPersistentPerformerId ToTinyPersistentId(this PerformerLite performer)
		{
			if (performer is IToPersistentId<PersistentPerformerId, TinyPersistentPerformerId> x)
			{
				return x.ToTinyPersistentId();
			}
			throw new NotImplementedException();
		}

		public static PersistentPerformerId ToPersistentId(this PerformerLite performer)
		{
			if (performer is IToPersistentId<PersistentPerformerId, TinyPersistentPerformerId> x)
			{
				return x.ToPersistentId();
			}
			throw new NotImplementedException();
		}

		public static TinyPersistentPerformanceId ToTinyPersistentId(this PerformanceLite performance)
		{
			if (performance is IToPersistentId<PersistentPerformanceId, TinyPersistentPerformanceId> x)
			{
				return x.ToTinyPersistentId();
			}
			throw new NotImplementedException();
		}

		public static PersistentPerformanceId ToPersistentId(this PerformanceLite performance)
		{
			if (performance is IToPersistentId<PersistentPerformanceId, TinyPersistentPerformanceId> x)
			{
				return x.ToPersistentId();
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Orders histogram entries and wraps them as HistogramItems. Priority items sort first,
		/// but only when priorityitems is given and mode is And. After that, higher counts come
		/// first, and itemComparer, if given, breaks ties. With counts {a:3, b:5, c:1}, priority
		/// {c} and mode And, the order is c, b, a; with mode null it is b, a, c.
		/// </summary>
		public static DataList<HistogramItem<TItem>> Finish<TItem>(this IEnumerable<KeyValuePair<TItem, int>> items, CriteriaMode? mode = null, IEnumerable<TItem> priorityitems = null, IComparer<TItem> itemComparer = null)
		{
			HashSet<TItem> priorityitems_set = ((priorityitems != null) ? priorityitems.ToSet() : null);
			// LINQ OrderBy is stable, so when no comparer is given, equal keys keep the order they
			// had in items.
			IOrderedEnumerable<KeyValuePair<TItem, int>> order = from x in items
				orderby priorityitems_set != null && mode == CriteriaMode.And && priorityitems_set.Contains(x.Key) descending, x.Value descending
				select x;
			if (itemComparer != null)
			{
				order = order.ThenBy((KeyValuePair<TItem, int> x) => x.Key, itemComparer);
			}
			return order.Select((KeyValuePair<TItem, int> x) => new HistogramItem<TItem>(x.Key, x.Value)).ToDataList();
		}

		/// <summary>
		/// Items with no source ids are dropped, because they would have no library id. The array
		/// is built eagerly, so grouping and iscountable run once per item during this call.
		/// Without a grouping the groupKey is null, and without iscountable every item counts.
		/// </summary>
		public static ServiceProxies.BrowseService.LibraryItem[] ToBROWSELibraryItems(this IEnumerable<LibraryTrack> tracks, Func<LibraryTrack, string> grouping = null, Func<LibraryTrack, bool> iscountable = null)
		{
			IEnumerable<LibraryTrack> tracks2 = tracks.Where((LibraryTrack x) => x.SourceIds.Count > 0);
			Func<LibraryTrack, string> grouping2 = grouping;
			Func<LibraryTrack, bool> iscountable2 = iscountable;
			return tracks2.Select((LibraryTrack x) => new ServiceProxies.BrowseService.LibraryItem
			{
				libraryIds = GetTrackSooids(x),
				source = x.ContentSource.ToString().ToLowerInvariant(),
				quality = x.GetBrowserQuality(),
				groupKey = ((grouping2 != null) ? grouping2(x) : null),
				isCompletePerformance = x.Performance?.IsComplete,
				isCountable = (iscountable2?.Invoke(x) ?? true)
			}).ToArray();
		}

		/// <summary>
		/// Albums report every content source string in sources and the first one in source. source
		/// is null when MediaSourceToStrings yields nothing.
		/// </summary>
		public static ServiceProxies.BrowseService.LibraryItem[] ToBROWSELibraryItems(this IEnumerable<LibraryAlbum> albums, Func<LibraryAlbum, string> grouping = null, Func<LibraryAlbum, bool> iscountable = null)
		{
			IEnumerable<LibraryAlbum> albums2 = albums.Where((LibraryAlbum x) => x.SourceIds.Count > 0);
			Func<LibraryAlbum, string> grouping2 = grouping;
			Func<LibraryAlbum, bool> iscountable2 = iscountable;
			return albums2.Select((LibraryAlbum x) => new ServiceProxies.BrowseService.LibraryItem
			{
				libraryIds = GetAlbumSooids(x),
				source = LibraryUtils.MediaSourceToStrings(x.ContentSource).FirstOrDefault(),
				sources = LibraryUtils.MediaSourceToStrings(x.ContentSource),
				quality = x.GetBrowserQuality(),
				groupKey = ((grouping2 != null) ? grouping2(x) : null),
				isCountable = (iscountable2?.Invoke(x) ?? true)
			}).ToArray();
		}

		/// <summary>
		/// Works carry only a single library id, taken from their first source id, with no source
		/// or quality.
		/// </summary>
		public static ServiceProxies.BrowseService.LibraryItem[] ToBROWSELibraryItems(this IEnumerable<LibraryWork> works, Func<LibraryWork, string> grouping = null, Func<LibraryWork, bool> iscountable = null)
		{
			IEnumerable<LibraryWork> works2 = works.Where((LibraryWork x) => x.SourceIds.Count > 0);
			Func<LibraryWork, string> grouping2 = grouping;
			Func<LibraryWork, bool> iscountable2 = iscountable;
			return works2.Select((LibraryWork x) => new ServiceProxies.BrowseService.LibraryItem
			{
				libraryId = TinySooid.Get(x.SourceIds.First()).ToString(),
				groupKey = ((grouping2 != null) ? grouping2(x) : null),
				isCountable = (iscountable2?.Invoke(x) ?? true)
			}).ToArray();
		}

		/// <summary>
		/// Sorts a new list, so the caller's sequence is left untouched. List.Sort is not stable,
		/// so albums the comparer ranks as equal may come out in any order.
		/// </summary>
		public static IEnumerable<LibraryAlbum> InQualityOrder(this IEnumerable<LibraryAlbum> albums)
		{
			List<LibraryAlbum> list = albums.ToList();
			list.Sort(AlbumLiteQualityComparer.Instance);
			return list;
		}

		/// <summary>
		/// Turns the callback-based loader into a Task. The task completes only when cb_load calls
		/// its callback. Every source id of every returned item is mapped to that item; if two
		/// items share a source id, the later one wins. Each requested sooid is then converted with
		/// TinySooid.Get and looked up. Sooids that match no item are absent from the dictionary
		/// rather than mapped to null.
		/// </summary>
		private static Task<Result<IDictionary<Sooid, TValue>>> LoadBrowserItems<TValue>(Library library, IList<Sooid> sooids, Func<TValue, IEnumerable<long>> cb_getsourceids, Action<IEnumerable<Sooid>, ResultCallback<IList<TValue>>> cb_load)
		{
			TaskCompletionSource<Result<IDictionary<Sooid, TValue>>> tcs = new TaskCompletionSource<Result<IDictionary<Sooid, TValue>>>();
			cb_load(sooids, delegate(Result<IList<TValue>> result)
			{
				if (result.IsSuccess)
				{
					Dictionary<Sooid, TValue> sooid2item = new Dictionary<Sooid, TValue>();
					Dictionary<long, TValue> sid2item = new Dictionary<long, TValue>();
					foreach (TValue value in result.Value)
					{
						IEnumerable<long> sourceIds = cb_getsourceids(value);
						foreach (long sid2 in sourceIds)
						{
							sid2item[sid2] = value;
						}
					}
					foreach (Sooid sooid in sooids)
					{
						long sid = TinySooid.Get(sooid);
						if (sid2item.TryGetValue(sid, out var item))
						{
							sooid2item[sooid] = item;
						}
					}
					tcs.SetResult(new Result<IDictionary<Sooid, TValue>>(sooid2item));
				}
				else
				{
					// On failure, a result is built from the failed one, so no partial dictionary
					// is returned.
					tcs.SetResult(new Result<IDictionary<Sooid, TValue>>(result));
				}
			});
			return tcs.Task;
		}

		/// <summary>
		/// The four LoadBrowser* methods differ only in which metadata call fetches the items.
		/// Albums and tracks also pass the library's content preferences string.
		/// </summary>
		public static Task<Result<IDictionary<Sooid, PerformerLite>>> LoadBrowserPerformers(this Library library, IList<Sooid> performersooids)
		{
			return LoadBrowserItems(library, performersooids, (PerformerLite p) => p.GetSourceIds(), delegate(IEnumerable<Sooid> ids, ResultCallback<IList<PerformerLite>> cb)
			{
				library.State.Metadata.GetPerformerLites(ids, library.State.Metadata.StreamingContext, cb);
			});
		}

		public static Task<Result<IDictionary<Sooid, AlbumLite>>> LoadBrowserAlbums(this Library library, IList<Sooid> albumsooids)
		{
			return LoadBrowserItems(library, albumsooids, (AlbumLite p) => p.GetSourceIds(), delegate(IEnumerable<Sooid> ids, ResultCallback<IList<AlbumLite>> cb)
			{
				library.State.Metadata.GetAlbumLites(ids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, cb);
			});
		}

		public static Task<Result<IDictionary<Sooid, TrackLite>>> LoadBrowserTracks(this Library library, IList<Sooid> tracksooids)
		{
			return LoadBrowserItems(library, tracksooids, (TrackLite p) => p.GetSourceIds(), delegate(IEnumerable<Sooid> ids, ResultCallback<IList<TrackLite>> cb)
			{
				library.State.Metadata.GetTrackLites(ids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, cb);
			});
		}

		public static Task<Result<IDictionary<Sooid, WorkLite>>> LoadBrowserWorks(this Library library, IList<Sooid> worksooids)
		{
			return LoadBrowserItems(library, worksooids, (WorkLite p) => p.GetSourceIds(), delegate(IEnumerable<Sooid> ids, ResultCallback<IList<WorkLite>> cb)
			{
				library.State.Metadata.GetWorkLites(ids, library.State.Metadata.StreamingContext, cb);
			});
		}

		/// <summary>
		/// FirstOrDefault gives 0 when a performer has no source ids, and those performers are
		/// skipped. The set collapses performers that share a first id into one entry.
		/// </summary>
		public static string[] ToBROWSE(this IList<PerformerLite> performers)
		{
			HashSet<string> set = new HashSet<string>();
			foreach (PerformerLite performer in performers)
			{
				long sid = performer.GetSourceIds().FirstOrDefault();
				if (sid != 0)
				{
					set.Add(TinySooid.Get(sid).ToString());
				}
			}
			return set.ToArray();
		}

		public static string[] ToBROWSE(this IList<WorkLite> works)
		{
			HashSet<string> set = new HashSet<string>();
			foreach (WorkLite work in works)
			{
				long sid = work.GetSourceIds().FirstOrDefault();
				if (sid != 0)
				{
					set.Add(TinySooid.Get(sid).ToString());
				}
			}
			return set.ToArray();
		}

		/// <summary>
		/// Picks at most four ids, in SourceIds order. The first id of each of three specific type
		/// codes gets its own slot, and the last branch takes the first id not claimed by an
		/// earlier branch, whatever its type. For ids [A(168), B(168), C(202)] the result is [A, B,
		/// C]: B fills the last slot because the 168 slot is already taken.
		/// </summary>
		private static string[] GetTrackSooids(LibraryTrack track)
		{
			List<string> sooids = new List<string>();
			bool has_local = false;
			bool has_tidal = false;
			bool has_qobuz = false;
			bool has_netmus = false;
			foreach (long sourceid in track.SourceIds)
			{
				if (!has_local && TinySooid.GetType(sourceid) == 168)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_local = true;
				}
				else if (!has_tidal && TinySooid.GetType(sourceid) == 202)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_tidal = true;
				}
				else if (!has_qobuz && TinySooid.GetType(sourceid) == 207)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_qobuz = true;
				}
				else if (!has_netmus)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_netmus = true;
				}
				// Once all four slots are filled, no later id could be added, so the loop stops.
				if (has_local && has_tidal && has_qobuz && has_netmus)
				{
					break;
				}
			}
			return sooids.ToArray();
		}

		/// <summary>
		/// Same selection as GetTrackSooids, but with the type codes used for album ids.
		/// </summary>
		private static string[] GetAlbumSooids(LibraryAlbum album)
		{
			List<string> sooids = new List<string>();
			bool has_local = false;
			bool has_tidal = false;
			bool has_qobuz = false;
			bool has_netmus = false;
			foreach (long sourceid in album.SourceIds)
			{
				if (!has_local && TinySooid.GetType(sourceid) == 166)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_local = true;
				}
				else if (!has_tidal && TinySooid.GetType(sourceid) == 200)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_tidal = true;
				}
				else if (!has_qobuz && TinySooid.GetType(sourceid) == 205)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_qobuz = true;
				}
				else if (!has_netmus)
				{
					sooids.Add(TinySooid.Get(sourceid).ToString());
					has_netmus = true;
				}
				if (has_local && has_tidal && has_qobuz && has_netmus)
				{
					break;
				}
			}
			return sooids.ToArray();
		}

		/// <summary>
		/// Builds an array indexed by each enum member's integer value, sized to the largest value
		/// plus one. Indices that match no defined member stay null.
		/// </summary>
		private static string[] MakeCreditTypeNames()
		{
			CreditType[] creditTypes = Enum.GetValues<CreditType>();
			int max = 0;
			foreach (CreditType t3 in creditTypes)
			{
				if ((int)t3 > max)
				{
					max = (int)t3;
				}
			}
			string[] names = new string[max + 1];
			foreach (CreditType t2 in creditTypes)
			{
				names[(int)t2] = t2.ToString();
			}
			return names;
		}

		/// <summary>
		/// Reads the cached name instead of calling Enum.ToString on every credit during filtering.
		/// The unsigned compare sends negative values and values past the table to ToString in a
		/// single check.
		/// </summary>
		public static string CreditTypeName(this CreditType type)
		{
			int v = (int)type;
			if ((uint)v >= (uint)_credittypenames.Length)
			{
				return type.ToString();
			}
			return _credittypenames[v];
		}

		/// <summary>
		/// True when pred accepts a filterable credit on the album or on any track, or a composer
		/// of any track's performed work.
		/// </summary>
		public static bool AnyCredit(this LibraryAlbum album, Func<LibraryCredit, bool> pred)
		{
			// Only filterable credits are checked, the album's own and the tracks', then again
			// through LibraryTrack.AnyCredit, which also counts work composers.
			if (album.Credits.Where((LibraryCredit x) => FilterableCredits.IsFilterableCredit(x.Type.CreditTypeName(), x.Role.Name)).Any((LibraryCredit x) => pred(x)) || album.Tracks.Any(delegate(LibraryTrack track)
			{
				ShortList<LibraryCredit> credits = track.Credits;
				return credits.Where((LibraryCredit x) => FilterableCredits.IsFilterableCredit(x.Type.CreditTypeName(), x.Role.Name)).Any((LibraryCredit x) => pred(x));
			}))
			{
				return true;
			}
			if (album.Tracks.Any((LibraryTrack x) => x.AnyCredit(pred)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only credits that FilterableCredits accepts for their type name and role reach pred.
		/// Work composers are then offered as synthetic composer credits built on the shared
		/// _composerCreditRole. These synthetic credits skip the filterable check.
		/// </summary>
		public static bool AnyCredit(this LibraryTrack track, Func<LibraryCredit, bool> pred)
		{
			if (track.Credits.Where((LibraryCredit x) => FilterableCredits.IsFilterableCredit(x.Type.CreditTypeName(), x.Role.Name)).Any((LibraryCredit x) => pred(x)))
			{
				return true;
			}
			if (!object.ReferenceEquals(track.Performance, null))
			{
				foreach (LibraryPerformer comp in track.Performance.Work.Composers)
				{
					if (pred(new LibraryCredit(null, _composerCreditRole, 0L, comp, CreditType.Composer)))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The checks run in a fixed order, and the first match wins: 1-bit samples give dsd, then
		/// an MQA rate gives mqa, then a lossy track gives lossy. A lossless track is "cd" only
		/// when both the sample rate (at most 48000) and the bit depth (at most 16) are known.
		/// 44100/16 gives cd; 44100/24, 96000/16, or a missing rate give high.
		/// </summary>
		public static string GetBrowserQuality(this LibraryTrack track)
		{
			if (track.BitsPerSample == 1)
			{
				return "dsd";
			}
			if (track.MQASampleRate.HasValue)
			{
				return "mqa";
			}
			if (!track.IsLossless)
			{
				return "lossy";
			}
			int? sampleRate = track.SampleRate;
			if (sampleRate.HasValue)
			{
				int valueOrDefault = sampleRate.GetValueOrDefault();
				if (valueOrDefault <= 48000)
				{
					sampleRate = track.BitsPerSample;
					if (sampleRate.HasValue)
					{
						int valueOrDefault2 = sampleRate.GetValueOrDefault();
						if (valueOrDefault2 <= 16)
						{
							return "cd";
						}
					}
				}
			}
			return "high";
		}

		/// <summary>
		/// Same classification as the track version, applied to the album's representative format.
		/// </summary>
		public static string GetBrowserQuality(this LibraryAlbum album)
		{
			LibraryAlbumFormat rep = album.AlbumFormat;
			if (rep.BitsPerSample == 1)
			{
				return "dsd";
			}
			if (rep.MQASampleRate.HasValue)
			{
				return "mqa";
			}
			if (!rep.IsLossless)
			{
				return "lossy";
			}
			int? sampleRate = rep.SampleRate;
			if (sampleRate.HasValue)
			{
				int valueOrDefault = sampleRate.GetValueOrDefault();
				if (valueOrDefault <= 48000)
				{
					sampleRate = rep.BitsPerSample;
					if (sampleRate.HasValue)
					{
						int valueOrDefault2 = sampleRate.GetValueOrDefault();
						if (valueOrDefault2 <= 16)
						{
							return "cd";
						}
					}
				}
			}
			return "high";
		}

		/// <summary>
		/// Grouping and ordering are converted by enum member name, so each name must also exist in
		/// the proxy enum for Parse to succeed. A null OrderingIsAscending becomes false, mode
		/// enums become lowercase strings, and groups are converted to camelCase.
		/// </summary>
		public static ServiceProxies.BrowseService.AlbumBrowserSpec ToBROWSE(this AlbumBrowserSpec spec)
		{
			Base.Utils.Parse<ServiceProxies.BrowseService.AlbumGrouping>(spec.Grouping.ToString());
			Base.Utils.Parse<ServiceProxies.BrowseService.AlbumOrdering>(spec.Ordering.ToString());
			_ = spec.OrderingIsAscending;
			return new ServiceProxies.BrowseService.AlbumBrowserSpec
			{
				Grouping = Base.Utils.Parse<ServiceProxies.BrowseService.AlbumGrouping>(spec.Grouping.ToString()),
				Ordering = Base.Utils.Parse<ServiceProxies.BrowseService.AlbumOrdering>(spec.Ordering.ToString()),
				OrderingIsAscending = spec.OrderingIsAscending ?? false,
				Filter = new ServiceProxies.BrowseService.AlbumFilterSpec
				{
					TextFilter = spec.Filter.TextFilter,
					RequireIsLive = spec.Filter.RequireIsLive,
					ExcludeIsLive = spec.Filter.ExcludeIsLive,
					RequireQualities = spec.Filter.RequireQualities.ToArray(),
					ExcludeQualities = spec.Filter.ExcludeQualities.ToArray(),
					RequireSources = spec.Filter.RequireSources.Select((MediaSource x) => x.ToString().ToLowerInvariant()).ToArray(),
					ExcludeSources = spec.Filter.ExcludeSources.Select((MediaSource x) => x.ToString().ToLowerInvariant()).ToArray(),
					RequireGroups = spec.Filter.RequireGroups.Select((string x) => x.PascalToCamelCase()).ToArray(),
					ExcludeGroups = spec.Filter.ExcludeGroups.Select((string x) => x.PascalToCamelCase()).ToArray(),
					GenresMode = spec.Filter.GenresMode.ToString().ToLowerInvariant(),
					RequireGenres = (from x in spec.Filter.RequireGenres
									 select x.Name).ToArray(),
					ExcludeGenres = (from x in spec.Filter.ExcludeGenres
									 select x.Name).ToArray(),
					RolesMode = spec.Filter.RolesMode.ToString().ToLowerInvariant(),
					RequireRoles = spec.Filter.RequireRoles.ToArray(),
					ExcludeRoles = spec.Filter.ExcludeRoles.ToArray(),
					ComposersMode = spec.Filter.ComposersMode.ToString().ToLowerInvariant(),
					RequireComposerIds = spec.Filter.RequireComposers.ToBROWSE(),
					ExcludeComposerIds = spec.Filter.ExcludeComposers.ToBROWSE(),
					ConductorsMode = spec.Filter.ConductorsMode.ToString().ToLowerInvariant(),
					RequireConductorIds = spec.Filter.RequireConductors.ToBROWSE(),
					ExcludeConductorIds = spec.Filter.ExcludeConductors.ToBROWSE(),
					ProducersMode = spec.Filter.ProducersMode.ToString().ToLowerInvariant(),
					RequireProducerIds = spec.Filter.RequireProducers.ToBROWSE(),
					ExcludeProducerIds = spec.Filter.ExcludeProducers.ToBROWSE(),
					EnsemblesMode = spec.Filter.EnsemblesMode.ToString().ToLowerInvariant(),
					RequireEnsembleIds = spec.Filter.RequireEnsembles.ToBROWSE(),
					ExcludeEnsembleIds = spec.Filter.ExcludeEnsembles.ToBROWSE(),
					PerformersMode = spec.Filter.PerformersMode.ToString().ToLowerInvariant(),
					RequirePerformerIds = spec.Filter.RequirePerformers.ToBROWSE(),
					ExcludePerformerIds = spec.Filter.ExcludePerformers.ToBROWSE(),
					LabelsMode = spec.Filter.LabelsMode.ToString().ToLowerInvariant(),
					RequireLabels = spec.Filter.RequireLabels.ToArray(),
					ExcludeLabels = spec.Filter.ExcludeLabels.ToArray()
				}
			};
		}

		/// <summary>
		/// Converts the work spec the same way as the album spec, name-matching grouping and
		/// ordering and lowercasing each mode. It also carries the catalog numbering system through
		/// unchanged.
		/// </summary>
		public static ServiceProxies.BrowseService.WorkBrowserSpec ToBROWSE(this WorkBrowserSpec spec)
		{
			Base.Utils.Parse<ServiceProxies.BrowseService.WorkGrouping>(spec.Grouping.ToString());
			Base.Utils.Parse<ServiceProxies.BrowseService.WorkOrdering>(spec.Ordering.ToString());
			_ = spec.OrderingIsAscending;
			return new ServiceProxies.BrowseService.WorkBrowserSpec
			{
				Grouping = Base.Utils.Parse<ServiceProxies.BrowseService.WorkGrouping>(spec.Grouping.ToString()),
				Ordering = Base.Utils.Parse<ServiceProxies.BrowseService.WorkOrdering>(spec.Ordering.ToString()),
				OrderingIsAscending = spec.OrderingIsAscending ?? false,
				CatalogNumberingSystem = spec.CatalogNumberingSystem,
				Filter = new ServiceProxies.BrowseService.WorkFilterSpec
				{
					TextFilter = spec.Filter.TextFilter,
					PeriodsMode = spec.Filter.PeriodsMode.ToString().ToLowerInvariant(),
					RequirePeriods = spec.Filter.RequirePeriods.ToArray(),
					ExcludePeriods = spec.Filter.ExcludePeriods.ToArray(),
					FormsMode = spec.Filter.FormsMode.ToString().ToLowerInvariant(),
					RequireForms = spec.Filter.RequireForms.ToArray(),
					ExcludeForms = spec.Filter.ExcludeForms.ToArray(),
					InstrumentationsMode = spec.Filter.InstrumentationsMode.ToString().ToLowerInvariant(),
					RequireInstrumentations = spec.Filter.RequireInstrumentations.ToArray(),
					ExcludeInstrumentations = spec.Filter.ExcludeInstrumentations.ToArray()
				}
			};
		}

		/// <summary>
		/// The track spec combines the album-style credit filters with the work-style period, form
		/// and instrumentation filters, and adds complete-performance flags and work ids.
		/// </summary>
		public static ServiceProxies.BrowseService.TrackBrowserSpec ToBROWSE(this TrackBrowserSpec spec)
		{
			Base.Utils.Parse<ServiceProxies.BrowseService.TrackGrouping>(spec.Grouping.ToString());
			Base.Utils.Parse<ServiceProxies.BrowseService.TrackOrdering>(spec.Ordering.ToString());
			_ = spec.OrderingIsAscending;
			return new ServiceProxies.BrowseService.TrackBrowserSpec
			{
				Grouping = Base.Utils.Parse<ServiceProxies.BrowseService.TrackGrouping>(spec.Grouping.ToString()),
				Ordering = Base.Utils.Parse<ServiceProxies.BrowseService.TrackOrdering>(spec.Ordering.ToString()),
				OrderingIsAscending = spec.OrderingIsAscending ?? false,
				Filter = new ServiceProxies.BrowseService.TrackFilterSpec
				{
					TextFilter = spec.Filter.TextFilter,
					RequireIsLive = spec.Filter.RequireIsLive,
					ExcludeIsLive = spec.Filter.ExcludeIsLive,
					RequireIsCompletePerformance = spec.Filter.RequireIsCompletePerformance,
					ExcludeIsCompletePerformance = spec.Filter.ExcludeIsCompletePerformance,
					RequireQualities = spec.Filter.RequireQualities.ToArray(),
					ExcludeQualities = spec.Filter.ExcludeQualities.ToArray(),
					RequireSources = spec.Filter.RequireSources.Select((MediaSource x) => x.ToString().ToLowerInvariant()).ToArray(),
					ExcludeSources = spec.Filter.ExcludeSources.Select((MediaSource x) => x.ToString().ToLowerInvariant()).ToArray(),
					GenresMode = spec.Filter.GenresMode.ToString().ToLowerInvariant(),
					RequireGenres = (from x in spec.Filter.RequireGenres
									 select x.Name).ToArray(),
					ExcludeGenres = (from x in spec.Filter.ExcludeGenres
									 select x.Name).ToArray(),
					RolesMode = spec.Filter.RolesMode.ToString().ToLowerInvariant(),
					RequireRoles = spec.Filter.RequireRoles.ToArray(),
					ExcludeRoles = spec.Filter.ExcludeRoles.ToArray(),
					ComposersMode = spec.Filter.ComposersMode.ToString().ToLowerInvariant(),
					RequireComposerIds = spec.Filter.RequireComposers.ToBROWSE(),
					ExcludeComposerIds = spec.Filter.ExcludeComposers.ToBROWSE(),
					ConductorsMode = spec.Filter.ConductorsMode.ToString().ToLowerInvariant(),
					RequireConductorIds = spec.Filter.RequireConductors.ToBROWSE(),
					ExcludeConductorIds = spec.Filter.ExcludeConductors.ToBROWSE(),
					ProducersMode = spec.Filter.ProducersMode.ToString().ToLowerInvariant(),
					RequireProducerIds = spec.Filter.RequireProducers.ToBROWSE(),
					ExcludeProducerIds = spec.Filter.ExcludeProducers.ToBROWSE(),
					EnsemblesMode = spec.Filter.EnsemblesMode.ToString().ToLowerInvariant(),
					RequireEnsembleIds = spec.Filter.RequireEnsembles.ToBROWSE(),
					ExcludeEnsembleIds = spec.Filter.ExcludeEnsembles.ToBROWSE(),
					PerformersMode = spec.Filter.PerformersMode.ToString().ToLowerInvariant(),
					RequirePerformerIds = spec.Filter.RequirePerformers.ToBROWSE(),
					ExcludePerformerIds = spec.Filter.ExcludePerformers.ToBROWSE(),
					WorksMode = spec.Filter.WorksMode.ToString().ToLowerInvariant(),
					RequireWorkIds = spec.Filter.RequireWorks.ToBROWSE(),
					ExcludeWorkIds = spec.Filter.ExcludeWorks.ToBROWSE(),
					LabelsMode = spec.Filter.LabelsMode.ToString().ToLowerInvariant(),
					RequireLabels = spec.Filter.RequireLabels.ToArray(),
					ExcludeLabels = spec.Filter.ExcludeLabels.ToArray(),
					PeriodsMode = spec.Filter.PeriodsMode.ToString().ToLowerInvariant(),
					RequirePeriods = spec.Filter.RequirePeriods.ToArray(),
					ExcludePeriods = spec.Filter.ExcludePeriods.ToArray(),
					FormsMode = spec.Filter.FormsMode.ToString().ToLowerInvariant(),
					RequireForms = spec.Filter.RequireForms.ToArray(),
					ExcludeForms = spec.Filter.ExcludeForms.ToArray(),
					InstrumentationsMode = spec.Filter.InstrumentationsMode.ToString().ToLowerInvariant(),
					RequireInstrumentations = spec.Filter.RequireInstrumentations.ToArray(),
					ExcludeInstrumentations = spec.Filter.ExcludeInstrumentations.ToArray()
				}
			};
		}

		public static bool IsFolder(this FolderItem item)
		{
			return item is Folder;
		}

		public static bool IsTrack(this FolderItem item)
		{
			return item is TrackLite;
		}

		/// <summary>
		/// Anything that is not a Folder counts as a file, including tracks. Use IsNonTrackFile to
		/// leave tracks out.
		/// </summary>
		public static bool IsFile(this FolderItem item)
		{
			return !item.IsFolder();
		}

		public static bool IsNonTrackFile(this FolderItem item)
		{
			return !(item.IsFolder() || item.IsTrack());
		}

		/// <summary>
		/// Each As* helper casts with as: it returns false and sets the out value to null when the
		/// item is not of that type.
		/// </summary>
		public static bool AsFolder(this FolderItem item, out Folder folder)
		{
			folder = item as Folder;
			return !ReferenceEquals(folder, null);
		}

		public static bool AsTrack(this FolderItem item, out TrackLite track)
		{
			track = item as TrackLite;
			return !ReferenceEquals(track, null);
		}

		public static bool AsAuxFile(this FolderItem item, out AuxFile auxfile)
		{
			auxfile = item as AuxFile;
			return !ReferenceEquals(auxfile, null);
		}

		public static bool AsSkippedFile(this FolderItem item, out SkippedFileFolderItem skippedfile)
		{
			skippedfile = item as SkippedFileFolderItem;
			return !ReferenceEquals(skippedfile, null);
		}

		/// <summary>
		/// Filled once when the class is initialized, before CreditTypeName first reads it.
		/// </summary>
		private static readonly string[] _credittypenames = MakeCreditTypeNames();

		/// <summary>
		/// One shared role object, used for every synthetic composer credit that AnyCredit passes
		/// to its predicate.
		/// </summary>
		private static readonly LibraryCreditRole _composerCreditRole = new LibraryCreditRole("Composer", CreditType.Composer);
	}
}
