/*
 * Keeps six full-text indexes for a music library (albums, tracks, works, performers, genres and
 * labels) and also holds a filter-and-sort query over playlist items. The Add and Remove overloads
 * only record documents or ids in pending lists, one set of lists per kind. Nothing reaches an
 * index until Flush takes a snapshot of every list, clears them, runs all deletions and then all
 * indexing. SearchLibrary2 queries the six indexes in parallel and splits the performer hits into
 * performers and composers, using the same tests that set performer popularity.
 * PlaylistItemsFocusQuery turns its criteria into compiled filters and a comparer once, in its
 * constructor; Perform then keeps the items that Accepts admits and sorts them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PetitSearch;
using Zalsabex.Search.Utils;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker;

namespace Eldelin.Broker.Music
{
	public class LibrarySearchIndex
	{
		/// <summary>
		/// One index per document kind, each created when the object is built. Albums, tracks and
		/// works pass false to Create, while performers, genres and labels pass true.
		/// </summary>
		public SearchIndex<LibraryAlbumDocument> _album_index = SearchIndex<LibraryAlbumDocument>.Create(false);
		public SearchIndex<LibraryTrackDocument> _track_index = SearchIndex<LibraryTrackDocument>.Create(false);
		public SearchIndex<LibraryWorkDocument> _work_index = SearchIndex<LibraryWorkDocument>.Create(false);
		public SearchIndex<LibraryPerformerDocument> _performer_index = SearchIndex<LibraryPerformerDocument>.Create(true);
		public SearchIndex<LibraryGenreDocument> _genre_index = SearchIndex<LibraryGenreDocument>.Create(true);
		public SearchIndex<LibraryLabelDocument> _label_index = SearchIndex<LibraryLabelDocument>.Create(true);

		/// <summary>
		/// Holds the objects queued since the last Flush, compared by their own types' equality, so
		/// repeated Add calls for one object give a single pending document. Flush clears these
		/// sets, so an object can be queued again after a flush.
		/// </summary>
		private readonly HashSet<LibraryAlbum> _albums_added = new HashSet<LibraryAlbum>();
		private readonly HashSet<LibraryTrack> _tracks_added = new HashSet<LibraryTrack>();
		private readonly HashSet<LibraryWork> _works_added = new HashSet<LibraryWork>();
		private readonly HashSet<LibraryPerformer> _performers_added = new HashSet<LibraryPerformer>();
		private readonly HashSet<LibraryGenre> _genres_added = new HashSet<LibraryGenre>();
		private readonly HashSet<LabelLite> _labels_added = new HashSet<LabelLite>();

		/// <summary>
		/// Pending batches that Flush swaps out. Adds hold ready-built documents, while removes
		/// hold only the string ids to delete.
		/// </summary>
		private readonly List<LibraryAlbumDocument> _album_adds = new List<LibraryAlbumDocument>();
		private readonly List<LibraryTrackDocument> _track_adds = new List<LibraryTrackDocument>();
		private readonly List<LibraryWorkDocument> _work_adds = new List<LibraryWorkDocument>();
		private readonly List<LibraryPerformerDocument> _performer_adds = new List<LibraryPerformerDocument>();
		private readonly List<LibraryGenreDocument> _genre_adds = new List<LibraryGenreDocument>();
		private readonly List<LibraryLabelDocument> _label_adds = new List<LibraryLabelDocument>();
		private readonly List<string> _album_removes = new List<string>();
		private readonly List<string> _track_removes = new List<string>();
		private readonly List<string> _work_removes = new List<string>();
		private readonly List<string> _performer_removes = new List<string>();
		private readonly List<string> _genre_removes = new List<string>();
		private readonly List<string> _label_removes = new List<string>();

		/// <summary>
		/// Field initialisers run before this body, so _cx already exists when it is started here.
		/// </summary>
		public LibrarySearchIndex()
		{
			this._cx.Start();
		}
		private static readonly Logger Log = new Logger("music/searchindex", "searchdebug", "zalsabex.broker.music.search.debug", null, null, null, false);

		/// <summary>
		/// The document is built when the album is queued, not at flush time.
		/// </summary>
		public void Add(LibraryAlbum album)
		{
			LibrarySearchIndex.Log.WriteDebug("add {0}", new object[]
			{
				album
			});
			if (this._albums_added.Add(album))
			{
				this._album_adds.Add(new LibraryAlbumDocument(album));
			}
		}

		/// <summary>
		/// Removals are not de-duplicated and do not cancel a pending Add of the same album. At
		/// flush both are applied: the delete runs first and the add second, so the album ends up
		/// indexed.
		/// </summary>
		public void Remove(LibraryAlbum album)
		{
			LibrarySearchIndex.Log.WriteDebug("remove {0}", new object[]
			{
				album
			});
			this._album_removes.Add(album.AlbumId.ToString());
		}

		public void Add(LibraryTrack track)
		{
			LibrarySearchIndex.Log.WriteDebug("add {0}", new object[]
			{
				track
			});
			if (this._tracks_added.Add(track))
			{
				this._track_adds.Add(new LibraryTrackDocument(track));
			}
		}

		public void Remove(LibraryTrack track)
		{
			LibrarySearchIndex.Log.WriteDebug("remove {0}", new object[]
			{
				track
			});
			this._track_removes.Add(track.TrackId.ToString());
		}

		public void Add(LibraryWork work)
		{
			LibrarySearchIndex.Log.WriteDebug("add {0}", new object[]
			{
				work
			});
			if (this._works_added.Add(work))
			{
				this._work_adds.Add(new LibraryWorkDocument(work));
			}
		}

		public void Remove(LibraryWork work)
		{
			LibrarySearchIndex.Log.WriteDebug("remove {0}", new object[]
			{
				work
			});
			this._work_removes.Add(work.WorkId.ToString());
		}

		/// <summary>
		/// Popularity is computed once, when the performer is first queued, and is stored in the
		/// document as the value the performer index's Popularity data comes from.
		/// </summary>
		public void Add(LibraryPerformer performer)
		{
			LibrarySearchIndex.Log.WriteDebug("add {0}", new object[]
			{
				performer
			});
			if (this._performers_added.Add(performer))
			{
				double artistPopularity = this.GetArtistPopularity(performer);
				this._performer_adds.Add(new LibraryPerformerDocument(performer, new double?(artistPopularity)));
			}
		}

		public void Remove(LibraryPerformer performer)
		{
			LibrarySearchIndex.Log.WriteDebug("remove {0}", new object[]
			{
				performer
			});
			this._performer_removes.Add(performer.PerformerId.ToString());
		}

		public void Add(LibraryGenre genre)
		{
			LibrarySearchIndex.Log.WriteDebug("add {0}", new object[]
			{
				genre
			});
			if (this._genres_added.Add(genre))
			{
				// The genre name serves as both Id and searchable Name, so two genre objects with
				// the same name produce documents with the same Id.
				this._genre_adds.Add(new LibraryGenreDocument
				{
					Id = genre.Name,
					Name = genre.Name,
					LibraryGenre = genre
				});
			}
		}

		public void Remove(LibraryGenre genre)
		{
			LibrarySearchIndex.Log.WriteDebug("remove {0}", new object[]
			{
				genre
			});
			// The delete key here is genre.ToString(), while Add keys the document by genre.Name.
			this._genre_removes.Add(genre.ToString());
		}

		public void Add(LibraryLabel label)
		{
			LibrarySearchIndex.Log.WriteDebug("add {0}", new object[]
			{
				label
			});
			if (this._labels_added.Add(label))
			{
				// As with genres, the label's name doubles as its document Id, and Remove deletes
				// by that same name.
				this._label_adds.Add(new LibraryLabelDocument
				{
					Id = label.Name,
					Name = label.Name,
					Label = label
				});
			}
		}

		public void Remove(LibraryLabel label)
		{
			LibrarySearchIndex.Log.WriteDebug("remove {0}", new object[]
			{
				label
			});
			this._label_removes.Add(label.Name);
		}

		public async Task Flush()
		{
			LibrarySearchIndex.Log.WriteDebug("flush", new object[0]);
			// Each pending list is copied and then cleared before the first await. Calls to Add or
			// Remove made while the index work is in progress therefore go into the next flush
			// instead of changing this batch.
			LibraryAlbumDocument[] albumAdds = this._album_adds.ToArray<LibraryAlbumDocument>();
			string[] albumRemoves = this._album_removes.ToArray();
			this._album_adds.Clear();
			this._albums_added.Clear();
			this._album_removes.Clear();
			LibraryTrackDocument[] trackAdds = this._track_adds.ToArray<LibraryTrackDocument>();
			string[] trackRemoves = this._track_removes.ToArray();
			this._track_adds.Clear();
			this._tracks_added.Clear();
			this._track_removes.Clear();
			LibraryWorkDocument[] workAdds = this._work_adds.ToArray<LibraryWorkDocument>();
			string[] workRemoves = this._work_removes.ToArray();
			this._work_adds.Clear();
			this._works_added.Clear();
			this._work_removes.Clear();
			LibraryPerformerDocument[] performerAdds = this._performer_adds.ToArray<LibraryPerformerDocument>();
			string[] performerRemoves = this._performer_removes.ToArray();
			this._performer_adds.Clear();
			this._performers_added.Clear();
			this._performer_removes.Clear();
			LibraryGenreDocument[] genreAdds = this._genre_adds.ToArray<LibraryGenreDocument>();
			string[] genreRemoves = this._genre_removes.ToArray();
			this._genre_adds.Clear();
			this._genres_added.Clear();
			this._genre_removes.Clear();
			LibraryLabelDocument[] labelAdds = this._label_adds.ToArray<LibraryLabelDocument>();
			string[] labelRemoves = this._label_removes.ToArray();
			this._label_adds.Clear();
			this._labels_added.Clear();
			this._label_removes.Clear();
			int addLength = albumAdds.Length + trackAdds.Length + workAdds.Length + performerAdds.Length + genreAdds.Length + labelAdds.Length;
			int removeLength = albumRemoves.Length + trackRemoves.Length + performerRemoves.Length + workRemoves.Length + genreRemoves.Length + labelRemoves.Length;
			// When nothing is pending, no index call is made and nothing is logged.
			if (addLength == 0 && removeLength == 0)
			{
				return;
			}
			// Any failure is logged and swallowed. The batch is not re-queued, because the pending
			// lists were already cleared above.
			try
			{
				Stopwatch deletionStopwatch = Stopwatch.StartNew();
				// Every deletion finishes before any indexing starts. This ordering is what makes
				// a Remove followed by an Add within one batch leave the item present.
				await Task.WhenAll(new Task[]
				{
					this._album_index.Delete(albumRemoves),
					this._track_index.Delete(trackRemoves),
					this._work_index.Delete(workRemoves),
					this._performer_index.Delete(performerRemoves),
					this._genre_index.Delete(genreRemoves),
					this._label_index.Delete(labelRemoves)
				});
				deletionStopwatch.Stop();
				LibrarySearchIndex.Log.WriteTrace("[search-index]  removed in {0}ms: {1} albums, {2} tracks, {3} works, {4} performers, {5} labels, {6} genres", new object[]
				{
					deletionStopwatch.ElapsedMilliseconds,
					albumRemoves.Length,
					trackRemoves.Length,
					workRemoves.Length,
					performerRemoves.Length,
					labelRemoves.Length,
					genreRemoves.Length
				});
				Stopwatch indexingSw = Stopwatch.StartNew();
				// Each index's adds run concurrently. The dictionaries the calls return are not
				// read.
				await Task.WhenAll(new Task<Dictionary<string, long>>[]
				{
					this._album_index.IndexDocuments(albumAdds, default),
					this._track_index.IndexDocuments(trackAdds, default),
					this._work_index.IndexDocuments(workAdds, default),
					this._performer_index.IndexDocuments(performerAdds, default),
					this._genre_index.IndexDocuments(genreAdds, default),
					this._label_index.IndexDocuments(labelAdds, default)
				});
				indexingSw.Stop();
				LibrarySearchIndex.Log.WriteTrace("[search-index] added in {0}ms: {1} albums, {2} tracks, {3} works, {4} performers, {5} labels, {6} genres", new object[]
				{
					indexingSw.ElapsedMilliseconds,
					albumAdds.Length,
					trackAdds.Length,
					workAdds.Length,
					performerAdds.Length,
					labelAdds.Length,
					genreAdds.Length
				});
			}
			catch (Exception ex)
			{
				LibrarySearchIndex.Log.WriteException("[search] EndMutation", ex);
			}
		}

		/// <summary>
		/// The comparison is on a nullable value, so a missing Composerness never passes the
		/// threshold. A non-person with 0.7 qualifies; IsComposerInteresting admits any performer,
		/// person or not.
		/// </summary>
		private static bool IsComposer(LibraryPerformer performer)
		{
			return (performer.Type != PerformerType.Person && (double?)performer.Composerness > 0.6) || performer.IsComposerInteresting;
		}

		/// <summary>
		/// A missing Composerness counts as 0 here, so such a performer passes unless flagged as a
		/// classical composer. A non-person with 0.7 passes both this test and IsComposer, so its
		/// hits appear in both result lists.
		/// </summary>
		private static bool IsPerformer(LibraryPerformer performer)
		{
			return performer.Composerness.GetValueOrDefault() < 0.8 && !performer.IsClassicalComposer;
		}

		/// <summary>
		/// The composer test is checked first and wins when both tests apply. With
		/// ComposerPopularity 0.3 the result is 0.8, and with it missing the result is 0.5. A
		/// person with Composerness 0.9 who is not flagged by IsComposerInteresting fails both
		/// tests and gets the base 0.5.
		/// </summary>
		private double GetArtistPopularity(LibraryPerformer artist)
		{
			if (IsComposer(artist))
			{
				return artist.ComposerPopularity.GetValueOrDefault() + 0.5;
			}
			if (IsPerformer(artist))
			{
				return artist.PerformerPopularity.GetValueOrDefault() + 0.5;
			}
			return 0.5;
		}

		/// <summary>
		/// Size caps each index's hits separately, so the combined result can hold up to six times
		/// size entries.
		/// </summary>
		public async Task<LibrarySearchResults> SearchLibrary2(string query, int size, SearchTrace trace)
		{
			// An invalid query returns empty results at once, without starting the trace timer.
			if (!QueryValidator.IsValidQuery(query))
			{
				return new LibrarySearchResults();
			}
			trace.Start("LibrarySearchTotal");
			// Album hits are ranked by the best single field score (Max). Fields have fixed
			// scores, from 10 for title and catalog numbers down to 1 for credits, and are
			// combined with the Popularity and UndefinedBoost features.
			var albumSearch = this._album_index.Search(new SearchRequest(query)
			{
				RequestedFields = new RequestedField[]
				{
					new RequestedField
					{
						FieldName = "Title",
						ConstScore = new double?(10.0)
					},
					new RequestedField
					{
						FieldName = "CatalogNumbers",
						ConstScore = new double?(10.0)
					},
					new RequestedField
					{
						FieldName = "Version",
						ConstScore = new double?(8.0)
					},
					new RequestedField
					{
						FieldName = "PerformedBy",
						ConstScore = new double?(5.0)
					},
					new RequestedField
					{
						FieldName = "MainPerformers",
						ConstScore = new double?(4.0)
					},
					new RequestedField
					{
						FieldName = "Credits",
						ConstScore = new double?(1.0)
					}
				},
				Size = size,
				Operator = SearchOperator.Or,
				RemoveNonSearchTerms = true,
				BoostPhraseHits = 1.05,
				ScoringOperator = ScoringOperator.Max,
				Features = new Feature[]
				{
					new Feature
					{
						FeatureName = "Popularity",
						Factor = 5.0
					},
					new Feature
					{
						FeatureName = "UndefinedBoost",
						Factor = 3.0
					}
				},
				SparseAccessIndexField = "auto"
			}, default);
			// Track hits use the same Max scoring as albums, but with closer field scores. A
			// FavoriteBoost feature, weighted 8, outweighs popularity.
			var trackSearch = this._track_index.Search(new SearchRequest(query)
			{
				RequestedFields = new RequestedField[]
				{
					new RequestedField
					{
						FieldName = "Title",
						ConstScore = new double?(1.2)
					},
					new RequestedField
					{
						FieldName = "AlbumPerformedBy",
						ConstScore = new double?(1.1)
					},
					new RequestedField
					{
						FieldName = "WorkTitle",
						ConstScore = new double?(1.1)
					},
					new RequestedField
					{
						FieldName = "CatalogNumbers",
						ConstScore = new double?(2.0)
					},
					new RequestedField
					{
						FieldName = "AlbumTitle",
						ConstScore = new double?(1.1)
					},
					new RequestedField
					{
						FieldName = "SecondaryPerformers",
						ConstScore = new double?(1.0)
					},
					new RequestedField
					{
						FieldName = "ClassicalComposers",
						ConstScore = new double?(1.0)
					}
				},
				Size = size,
				Operator = SearchOperator.Or,
				RemoveNonSearchTerms = true,
				BoostPhraseHits = 1.05,
				ScoringOperator = ScoringOperator.Max,
				Features = new Feature[]
				{
					new Feature
					{
						FeatureName = "Popularity",
						Factor = 6.0
					},
					new Feature
					{
						FeatureName = "UnidentifiedBoost",
						Factor = 3.0
					},
					new Feature
					{
						FeatureName = "FavoriteBoost",
						Factor = 8.0
					}
				},
				SparseAccessIndexField = "auto"
			}, default);
			// Works are the only search using the And operator; the others use Or. Works also use
			// per-field Boost values with additive scoring and no ranking features.
			var workSearch = this._work_index.Search(new SearchRequest(query)
			{
				RequestedFields = new RequestedField[]
				{
					new RequestedField
					{
						FieldName = "Title"
					},
					new RequestedField
					{
						FieldName = "CatalogNumbers",
						Boost = 3.0
					},
					new RequestedField
					{
						FieldName = "Composers",
						Boost = 2.0
					}
				},
				Size = size,
				Operator = SearchOperator.And,
				RemoveNonSearchTerms = true,
				BoostPhraseHits = 1.05,
				ScoringOperator = ScoringOperator.Add
			}, default);
			// With RequestedFields null, genre and label searches do not restrict which fields are
			// queried. Scores from matching fields are added.
			var genreSearch = this._genre_index.Search(new SearchRequest(query)
			{
				RequestedFields = null,
				Size = size,
				Operator = SearchOperator.Or,
				RemoveNonSearchTerms = true,
				BoostPhraseHits = 1.05,
				ScoringOperator = ScoringOperator.Add,
				SparseAccessIndexField = "auto"
			}, default);
			var labelSearch = this._label_index.Search(new SearchRequest(query)
			{
				RequestedFields = null,
				Size = size,
				Operator = SearchOperator.Or,
				RemoveNonSearchTerms = true,
				BoostPhraseHits = 1.05,
				ScoringOperator = ScoringOperator.Add,
				SparseAccessIndexField = "auto"
			}, default);
			// One performer search supplies both the performers and the composers lists. Both are
			// filtered afterwards from these same hits.
			var performerSearch = this._performer_index.Search(new SearchRequest(query)
			{
				RequestedFields = new RequestedField[]
				{
					new RequestedField
					{
						FieldName = "Name",
						Boost = 2.0
					},
					new RequestedField
					{
						FieldName = "AlsoKnownAs"
					}
				},
				Size = size,
				Operator = SearchOperator.Or,
				RemoveNonSearchTerms = true,
				BoostPhraseHits = 1.05,
				Features = null,
				ScoringOperator = ScoringOperator.Add,
				SparseAccessIndexField = "auto"
			}, default);
			// All six searches were started above without being awaited, so they run concurrently.
			// Reading Result after this point does not block.
			await Task.WhenAll(new Task[]
			{
				albumSearch,
				trackSearch,
				workSearch,
				genreSearch,
				labelSearch,
				performerSearch
			});
			SearchResult<LibraryPerformerDocument> performers = LibrarySearchIndex.FilterPerformers(performerSearch.Result);
			SearchResult<LibraryPerformerDocument> composers = LibrarySearchIndex.FilterComposers(performerSearch.Result);
			trace.Finish("LibrarySearchTotal");
			return new LibrarySearchResults
			{
				Albums = albumSearch.Result,
				Tracks = trackSearch.Result,
				Works = workSearch.Result,
				Performers = performers,
				Composers = composers,
				Genres = genreSearch.Result,
				Labels = labelSearch.Result
			};
		}

		/// <summary>
		/// Keeps only hits that pass IsComposer, in their original order. TotalResults is copied
		/// from the unfiltered result, so it can exceed the number of hits kept.
		/// </summary>
		private static SearchResult<LibraryPerformerDocument> FilterComposers(SearchResult<LibraryPerformerDocument> allPerformerHits)
		{
			return new SearchResult<LibraryPerformerDocument>((from x in allPerformerHits.Hits
															  where LibrarySearchIndex.IsComposer(x.Document.LibraryPerformer)
															  select x).ToList(), allPerformerHits.TotalResults, null);
		}

		/// <summary>
		/// Same as FilterComposers but with the IsPerformer test. A performer can appear in both
		/// lists or in neither.
		/// </summary>
		private static SearchResult<LibraryPerformerDocument> FilterPerformers(SearchResult<LibraryPerformerDocument> allPerformerHits)
		{
			return new SearchResult<LibraryPerformerDocument>((from x in allPerformerHits.Hits
															  where LibrarySearchIndex.IsPerformer(x.Document.LibraryPerformer)
															  select x).ToList(), allPerformerHits.TotalResults, null);
		}

		private readonly ThreadPoolSynchronizationContext _cx = new ThreadPoolSynchronizationContext();
	}
	/// <summary>
	/// Selects and orders the items of one playlist according to a PlaylistItemQueryCriteria.
	/// </summary>
	internal class PlaylistItemsFocusQuery : IQueryCriteria<PlaylistItem>
	{
		/// <summary>
		/// Uses Sooid.Empty as the profile and default criteria.
		/// </summary>
		public PlaylistItemsFocusQuery(Library library, Playlist playlist)
			: this(library, playlist, Sooid.Empty, new PlaylistItemQueryCriteria())
		{
		}

		public PlaylistItemsFocusQuery(Library library, Playlist playlist, Sooid profileid, PlaylistItemQueryCriteria criteria)
		{
			this._playlist = playlist;
			this._criteria = criteria;
			this._sortenv = new SortEnv
			{
				Language = criteria.UiLanguage,
				Library = library,
				ProfileId = profileid,
				OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
				OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
				AlbumDatePreference = criteria.Ordering.AlbumDatePreference
			};
			// Queue ordering compares the items' QueryIndex values, reversed only when Direction
			// is Reverse. Every other ordering wraps a track comparer and falls back to
			// ArchiveOrder when no TrackOrdering is set.
			if (criteria.Ordering.Ordering == PlaylistItemOrdering.Queue)
			{
				this._ordering = ((criteria.Ordering.Direction != OrderingDirection.Reverse) ? PlaylistItemsFocusQuery._Ordering.Instance : PlaylistItemsFocusQuery._Ordering.Instance.Reverse<PlaylistItem>());
			}
			else
			{
				this._ordering = new PlaylistItemComparerAdapter(ComparerFactory.CreateTrackComparer(this._sortenv, criteria.Ordering.TrackOrdering ?? TrackOrdering.ArchiveOrder, criteria.Ordering.Direction));
			}
			// A filter is built only for non-empty criteria text. A filter left null means Accepts
			// skips that check.
			if (!string.IsNullOrEmpty(this._criteria.TrackTitleTextFilter))
			{
				this._keytextfilter_tracktitle = TextFilterHelper.GenerateKeyTextFilter(this._criteria.TrackTitleTextFilter);
			}
			if (!string.IsNullOrEmpty(this._criteria.AlbumTitleTextFilter))
			{
				this._keytextfilter_albumtitle = TextFilterHelper.GenerateKeyTextFilter(this._criteria.AlbumTitleTextFilter);
			}
			if (!string.IsNullOrEmpty(this._criteria.AlbumPerformedByTextFilter))
			{
				this._keytextfilter_albumperformedby = TextFilterHelper.GenerateKeyTextFilter(this._criteria.AlbumPerformedByTextFilter);
			}
			if (!string.IsNullOrEmpty(this._criteria.TrackMainPerformerTextFilter))
			{
				this._keytextfilter_trackmainperformer = TextFilterHelper.GenerateKeyTextFilter(this._criteria.TrackMainPerformerTextFilter);
			}
			if (!string.IsNullOrEmpty(this._criteria.TrackComposerTextFilter))
			{
				this._keytextfilter_trackcomposer = TextFilterHelper.GenerateKeyTextFilter(this._criteria.TrackComposerTextFilter);
			}
			// Unlike the other filters, the path filter is a sort-key string rather than a Regex,
			// and it is later matched with the exact-match helper.
			if (!string.IsNullOrEmpty(this._criteria.PathTextFilter))
			{
				this._keytextfilter_path = KeyNameHelper.DefaultSortKey(this._criteria.PathTextFilter, true);
			}
		}

		/// <summary>
		/// Items are filtered first and sorted afterwards. List.Sort is not stable, so items the
		/// comparer treats as equal may come out in any order.
		/// </summary>
		public List<PlaylistItem> Perform()
		{
			List<PlaylistItem> list = new List<PlaylistItem>();
			foreach (PlaylistItem item in this._playlist.Items)
			{
				if (this.Accepts(item))
				{
					list.Add(item);
				}
			}
			list.Sort(this._ordering);
			return list;
		}

		/// <summary>
		/// Checks run in sequence and stop at the first failure, so an item must pass every active
		/// filter. Invalid items, items from another playlist, and tracks that are not
		/// ISortableTrack are always rejected.
		/// </summary>
		public bool Accepts(PlaylistItem item)
		{
			if (!item.IsValid)
			{
				return false;
			}
			if (item.Playlist != this._playlist)
			{
				return false;
			}
			// When RequireDuplicates is set, the item must be in the playlist's ComputeDuplicates
			// result, which is requested on each call.
			if (this._criteria.RequireDuplicates && !this._playlist.ComputeDuplicates().Contains(item))
			{
				return false;
			}
			ISortableTrack sortableTrack = item.Track as ISortableTrack;
			if (sortableTrack == null)
			{
				return false;
			}
			if (this._keytextfilter_tracktitle != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_tracktitle, sortableTrack.SortKey))
			{
				return false;
			}
			if (this._keytextfilter_albumtitle != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_albumtitle, sortableTrack.Album.GetLocalizedSortKey(this._sortenv)))
			{
				return false;
			}
			if (this._keytextfilter_albumperformedby != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_albumperformedby, sortableTrack.Album.GetPerformedBySortKey(this._sortenv)))
			{
				return false;
			}
			if (this._keytextfilter_path != null && !LibraryUtils.ExactMatchKeyTextFilterFast(this._keytextfilter_path, sortableTrack.GetPathSortKey(this._sortenv)))
			{
				return false;
			}
			if (this._keytextfilter_trackcomposer != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_trackcomposer, sortableTrack.GetComposersSortKey(this._sortenv)))
			{
				return false;
			}
			if (this._keytextfilter_trackmainperformer != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_trackmainperformer, sortableTrack.GetMainPerformersSortKey(this._sortenv)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gives callers the same comparer Perform sorts with.
		/// </summary>
		public IComparer<PlaylistItem> Ordering
		{
			get
			{
				return this._ordering;
			}
		}

		private readonly Playlist _playlist;

		private readonly PlaylistItemQueryCriteria _criteria;

		private readonly SortEnv _sortenv;

		private readonly IComparer<PlaylistItem> _ordering;

		internal Regex _keytextfilter_tracktitle;

		internal Regex _keytextfilter_albumtitle;

		internal Regex _keytextfilter_albumperformedby;

		internal Regex _keytextfilter_trackmainperformer;

		internal Regex _keytextfilter_trackcomposer;

		internal string _keytextfilter_path;

		private class _TrackOrdering : IComparer<PlaylistItem>
		{
			/// <summary>
			/// Compares QueryIndex in ascending order, just as _Ordering does.
			/// </summary>
			public int Compare(PlaylistItem x, PlaylistItem y)
			{
				return x.QueryIndex.CompareTo(y.QueryIndex);
			}

			public static readonly PlaylistItemsFocusQuery._Ordering Instance = new PlaylistItemsFocusQuery._Ordering();
		}
		private class _Ordering : IComparer<PlaylistItem>
		{
			/// <summary>
			/// Ascending QueryIndex order. The constructor reverses this comparer for
			/// OrderingDirection.Reverse.
			/// </summary>
			public int Compare(PlaylistItem x, PlaylistItem y)
			{
				return x.QueryIndex.CompareTo(y.QueryIndex);
			}

			public static readonly PlaylistItemsFocusQuery._Ordering Instance = new PlaylistItemsFocusQuery._Ordering();
		}
	}
}
