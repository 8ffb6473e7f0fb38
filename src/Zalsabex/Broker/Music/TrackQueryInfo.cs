/*
 * Builds faceted summaries of a library track search: for one set of criteria it keeps live
 * histograms and yes/no counts over fields such as genres, years, formats and performers, and it
 * also answers on-demand histogram requests filtered by text. The constructor creates one live
 * query for the full criteria. For each facet whose own filter is set, it creates a second query
 * with just that filter removed, so the facet counts what the other filters allow; facets with no
 * such filter reuse the full query object. Each query's Changed event leads into _Compute, which
 * rebuilds only the facets bound to that query and then fires the instance's change event. The Get
 * methods post a one-shot search and post the resulting histogram back to the caller's context,
 * and Dispose posts the disposal of every live query.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using System.Linq;
using Zalsabex.Broker.Music;
using Zalsabex.Audio;
using static Zalsabex.Client.Models.Extensions;

namespace Zalsabex.Broker.Music
{
	public class TrackQueryInfo : SharedObject<TrackQueryInfo, MediaThread>, Zalsabex.Broker.Api.TrackQueryInfo
	{
		/// <summary>
		/// Each facet below follows one pattern. If the criteria filter that facet, the criteria
		/// are cloned, only that facet's fields are cleared and a separate live query is built;
		/// otherwise the facet is aliased to _client_query. Example: with only RequireTags set,
		/// _tags_query is a new query without the tag filter, while every other facet query is the
		/// same object as _client_query, so two queries run in all.
		/// </summary>
		public TrackQueryInfo(Library library, Sooid profileid, TrackQueryCriteria criteria)
		{
			_library = library;
			_profileid = profileid;
			_criteria = criteria;
			// The sort environment carries the library and the criteria's language preferences
			// into MatchKeyTextFilter for the performer, production and composer text filters.
			_env = new SortEnv() { Library = _library, LanguagePreferences = _criteria.LanguagePreferences };
			_profileidguid = profileid.ToProfileGuid();

			// set up query sets for different queries
			_client_query = _Query(criteria);
			// Locations, tags, years, dates, play counts, ratings and the audio and flag facets
			// are split whenever their filter is set, regardless of any mode.
			if (criteria.RequireLocations.Count > 0 || criteria.ExcludeLocations.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireLocations.Clear();
				newcriteria.ExcludeLocations.Clear();
				_locations_query = _Query(newcriteria);
			}
			else
			{
				_locations_query = _client_query;
			}
			// Performers, production, composers, genres and labels are split only in And mode. In
			// Or mode the facet keeps the full query, and _Compute passes the selected and
			// excluded values to its histogram as priority items instead.
			if (criteria.PerformersMode == CriteriaMode.And && (criteria.RequirePerformers.Count > 0 || criteria.ExcludePerformers.Count > 0))
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequirePerformers.Clear();
				newcriteria.ExcludePerformers.Clear();
				_performers_query = _Query(newcriteria);
			}
			else
			{
				_performers_query = _client_query;
			}
			if (criteria.ProductionMode == CriteriaMode.And && (criteria.RequireProduction.Count > 0 || criteria.ExcludeProduction.Count > 0))
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireProduction.Clear();
				newcriteria.ExcludeProduction.Clear();
				_production_query = _Query(newcriteria);
			}
			else
			{
				_production_query = _client_query;
			}
			if (criteria.ComposersMode == CriteriaMode.And && (criteria.RequireComposers.Count > 0 || criteria.ExcludeComposers.Count > 0))
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireComposers.Clear();
				newcriteria.ExcludeComposers.Clear();
				_composers_query = _Query(newcriteria);
			}
			else
			{
				_composers_query = _client_query;
			}
			// When genre objects are filtered, only the object lists are cleared and the name
			// lists stay in the cloned criteria. The name lists are cleared only when no genre
			// objects are filtered.
			if (criteria.GenresMode == CriteriaMode.And && (criteria.RequireGenreObjects.Count > 0 || criteria.ExcludeGenreObjects.Count > 0))
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireGenreObjects.Clear();
				newcriteria.ExcludeGenreObjects.Clear();
				_genres_query = _Query(newcriteria);
			}
			else if (criteria.GenresMode == CriteriaMode.And && (criteria.RequireGenres.Count > 0 || criteria.ExcludeGenres.Count > 0))
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireGenres.Clear();
				newcriteria.ExcludeGenres.Clear();
				_genres_query = _Query(newcriteria);
			}
			else
			{
				_genres_query = _client_query;
			}
			if (criteria.LabelsMode == CriteriaMode.And && (criteria.RequireLabels.Count > 0 || criteria.ExcludeLabels.Count > 0))
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireLabels.Clear();
				newcriteria.ExcludeLabels.Clear();
				_labels_query = _Query(newcriteria);
			}
			else
			{
				_labels_query = _client_query;
			}
			if (criteria.RequireTags.Count > 0 || criteria.ExcludeTags.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireTags.Clear();
				newcriteria.ExcludeTags.Clear();
				_tags_query = _Query(newcriteria);
			}
			else
			{
				_tags_query = _client_query;
			}
			// Both date bounds are cleared together, so the year histogram spans every year the
			// other filters allow.
			if (criteria.MinDate != null || criteria.MaxDate != null)
			{
				var newcriteria = criteria.Clone();
				newcriteria.MinDate = newcriteria.MaxDate = null;
				_years_query = _Query(newcriteria);
			}
			else
			{
				_years_query = _client_query;
			}
			// All four import-date fields are cleared, both the absolute bounds and the
			// last-N-days windows, so the import histogram is free of every import filter.
			if (criteria.MinImportDate != null || criteria.MaxImportDate != null || criteria.RequireImportedInLastNDays != null || criteria.ExcludeImportedInLastNDays != null)
			{
				var newcriteria = criteria.Clone();
				newcriteria.MinImportDate = newcriteria.MaxImportDate = null;
				newcriteria.RequireImportedInLastNDays = newcriteria.ExcludeImportedInLastNDays = null;
				_importdate_query = _Query(newcriteria);
			}
			else
			{
				_importdate_query = _client_query;
			}
			if (criteria.RequirePlayedInLastNDays != null || criteria.ExcludePlayedInLastNDays != null)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequirePlayedInLastNDays = newcriteria.ExcludePlayedInLastNDays = null;
				_playdate_query = _Query(newcriteria);
			}
			else
			{
				_playdate_query = _client_query;
			}
			// A rating filter on either the required or the excluded side splits the ratings facet
			// into its own query.
			if (criteria.RequireRatings.Count + criteria.ExcludeRatings.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireRatings.Clear();
				newcriteria.ExcludeRatings.Clear();
				_rating_query = _Query(newcriteria);
			}
			else
			{
				_rating_query = _client_query;
			}
			if (criteria.RequireRatings.Count + criteria.ExcludeRatings.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireRatings.Clear();
				newcriteria.ExcludeRatings.Clear();
				_rating_query = _Query(newcriteria);
			}
			else
			{
				_rating_query = _client_query;
			}
			if (criteria.MinPlayCount != null || criteria.MaxPlayCount != null)
			{
				var newcriteria = criteria.Clone();
				newcriteria.MinPlayCount = newcriteria.MaxPlayCount = null;
				_playcounts_query = _Query(newcriteria);
			}
			else
			{
				_playcounts_query = _client_query;
			}
			// The boolean pairs are reset to false on the clone, which drops the flag filter; the
			// matching yes and no counts then cover tracks both with and without the flag.
			if (criteria.RequireIsPick || criteria.ExcludeIsPick)
			{
				var newcriteria = criteria.Clone();
				newcriteria.ExcludeIsPick = newcriteria.RequireIsPick = false;
				_ispick_query = _Query(newcriteria);
			}
			else
			{
				_ispick_query = _client_query;
			}
			if (criteria.RequireIsMQA || criteria.ExcludeIsMQA)
			{
				var newcriteria = criteria.Clone();
				newcriteria.ExcludeIsMQA = newcriteria.RequireIsMQA = false;
				_ismqa_query = _Query(newcriteria);
			}
			else
			{
				_ismqa_query = _client_query;
			}
			if (criteria.RequireIsLive || criteria.ExcludeIsLive)
			{
				var newcriteria = criteria.Clone();
				newcriteria.ExcludeIsLive = newcriteria.RequireIsLive = false;
				_islive_query = _Query(newcriteria);
			}
			else
			{
				_islive_query = _client_query;
			}
			if (criteria.RequireHasLyrics || criteria.ExcludeHasLyrics)
			{
				var newcriteria = criteria.Clone();
				newcriteria.ExcludeHasLyrics = newcriteria.RequireHasLyrics = false;
				_haslyrics_query = _Query(newcriteria);
			}
			else
			{
				_haslyrics_query = _client_query;
			}
			if (criteria.RequireSampleRates.Count > 0 || criteria.ExcludeSampleRates.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireSampleRates.Clear();
				newcriteria.ExcludeSampleRates.Clear();
				_samplerate_query = _Query(newcriteria);
			}
			else
			{
				_samplerate_query = _client_query;
			}
			if (criteria.MinLossyBitRate != null || criteria.MaxLossyBitRate != null)
			{
				var newcriteria = criteria.Clone();
				newcriteria.MinLossyBitRate = null;
				newcriteria.MaxLossyBitRate = null;
				_lossybitrate_query = _Query(newcriteria);
			}
			else
			{
				_lossybitrate_query = _client_query;
			}
			if (criteria.MinLoudnessRange != null || criteria.MaxLoudnessRange != null)
			{
				var newcriteria = criteria.Clone();
				newcriteria.MinLoudnessRange = null;
				newcriteria.MaxLoudnessRange = null;
				_loudness_range_query = _Query(newcriteria);
			}
			else
			{
				_loudness_range_query = _client_query;
			}
			if (criteria.RequireBitsPerSample.Count > 0 || criteria.ExcludeBitsPerSample.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireBitsPerSample.Clear();
				newcriteria.ExcludeBitsPerSample.Clear();
				_bitspersample_query = _Query(newcriteria);
			}
			else
			{
				_bitspersample_query = _client_query;
			}
			if (criteria.RequireChannelLayout.Count > 0 || criteria.ExcludeChannelLayout.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireChannelLayout.Clear();
				newcriteria.ExcludeChannelLayout.Clear();
				_channellayout_query = _Query(newcriteria);
			}
			else
			{
				_channellayout_query = _client_query;
			}
			if (criteria.RequireFileFormats.Count > 0 || criteria.ExcludeFileFormats.Count > 0)
			{
				var newcriteria = criteria.Clone();
				newcriteria.RequireFileFormats.Clear();
				newcriteria.ExcludeFileFormats.Clear();
				_fileformat_query = _Query(newcriteria);
			}
			else
			{
				_fileformat_query = _client_query;
			}

			// Start computing the results
			WriteBarrier();

			// The computation runs after WriteBarrier. Each query in _queries is computed once; a
			// query shared by many facets fills all of them in one pass, because _Compute compares
			// each facet's query to its argument by reference. The change is signalled once, after
			// every query is computed.
			foreach (var query in _queries)
			{
				_Compute(query);
			}

			// signal the change
			OnChanged();
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy: reference fields such as the criteria, the queries
		/// and the shared lists point at the same objects in both instances.
		/// </summary>
		protected override TrackQueryInfo Copy ()
		{
			return (TrackQueryInfo)MemberwiseClone ();
		}

		/// <summary>
		/// Runs a fresh one-shot search instead of reading a live query. In Or mode it searches
		/// with the full criteria. In And mode it drops the performer filters, so with
		/// RequirePerformers = {A} the result counts every performer on tracks the other filters
		/// allow, not just those credited alongside A. Name-only performers are skipped.
		/// </summary>
		public void GetPerformers (string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
		{
			Post ((clientcx)=>
			{
				List<LibraryTrack> tracks;
				if (_criteria.PerformersMode == CriteriaMode.Or)
				{
					tracks = _OneShotQuery (_criteria);
				}
				else
				{
					var searchcriteria = _criteria.Clone ();
					searchcriteria.RequirePerformers.Clear ();
					searchcriteria.ExcludePerformers.Clear ();
					tracks = _OneShotQuery (searchcriteria);
				}

				// In Or mode the required and excluded performers are handed to the histogram as
				// priority items; in And mode none are passed.
				var histo = new HistogramHelper<PerformerLite> (_criteria.PerformersMode == CriteriaMode.Or ? _criteria.RequirePerformers.Concat (_criteria.ExcludePerformers) : null);
				foreach (var track in tracks)
				{
					foreach (var performer in track.GetPerformers ())
					{
						if (!performer.IsNameOnly)
						{
							histo.Add (performer);
						}
					}
				}

				// When GenerateKeyTextFilter returns null, the where clause keeps every entry.
				// Otherwise each value is matched as a LibraryPerformer under _env.
				var keytextfilter = LibraryUtils.GenerateKeyTextFilter (textfilter);
				var result = (from x in histo where keytextfilter == null || LibraryUtils.MatchKeyTextFilter (keytextfilter, x.Value as LibraryPerformer, _env) select x).ToList ();

				// The callback is posted to the caller's context, not invoked here.
				clientcx.Post(()=>cb_result (result));
			});
		}
		/// <summary>
		/// Same steps as GetPerformers, but over each track's production credits and the production
		/// filters and mode.
		/// </summary>
		public void GetProduction (string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
		{
			Post ((clientcx)=>
			{
				List<LibraryTrack> tracks;
				if (_criteria.ProductionMode == CriteriaMode.Or)
				{
					tracks = _OneShotQuery (_criteria);
				}
				else
				{
					var searchcriteria = _criteria.Clone ();
					searchcriteria.RequireProduction.Clear ();
					searchcriteria.ExcludeProduction.Clear ();
					tracks = _OneShotQuery (searchcriteria);
				}

				var histo = new HistogramHelper<PerformerLite> (_criteria.ProductionMode == CriteriaMode.Or ? _criteria.RequireProduction.Concat (_criteria.ExcludeProduction) : null);
				foreach (var track in tracks)
				{
					foreach (var performer in track.GetProduction ())
					{
						if (!performer.IsNameOnly)
						{
							histo.Add (performer);
						}
					}
				}

				var keytextfilter = LibraryUtils.GenerateKeyTextFilter (textfilter);
				var result = (from x in histo where keytextfilter == null || LibraryUtils.MatchKeyTextFilter (keytextfilter, x.Value as LibraryPerformer, _env) select x).ToList ();

				clientcx.Post(()=>cb_result (result));
			});
		}
		/// <summary>
		/// The list objects behind these properties never change, because the fields are readonly.
		/// _Compute calls Replace on them, so a holder of a list sees the new data after each
		/// recompute.
		/// </summary>
		public DataList<HistogramItem<PerformerLite>> Composers => _firstcomposers;
		public DataList<HistogramItem<PerformerLite>> Performers => _firstperformers;
		public DataList<HistogramItem<PerformerLite>> Production => _firstproduction;
		public DataList<HistogramItem<TagLite>> Tags => _tags;
		public DataList<HistogramItem<string>> Labels => _firstlabels;
		/// <summary>
		/// Same steps as GetPerformers, over composer credits with the composer filters and mode.
		/// </summary>
		public void GetComposers (string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
		{
			Post ((clientcx)=>
			{
				List<LibraryTrack> tracks;
				if (_criteria.ComposersMode == CriteriaMode.Or)
				{
					tracks = _OneShotQuery (_criteria);
				}
				else
				{
					var searchcriteria = _criteria.Clone ();
					searchcriteria.RequireComposers.Clear ();
					searchcriteria.ExcludeComposers.Clear ();
					tracks = _OneShotQuery (searchcriteria);
				}

				var histo = new HistogramHelper<PerformerLite> (_criteria.ComposersMode == CriteriaMode.Or ? _criteria.RequireComposers.Concat (_criteria.ExcludeComposers) : null);
				foreach (var track in tracks)
				{
					foreach (var composer in track.GetComposers ())
					{
						if (!composer.IsNameOnly)
						{
							histo.Add (composer);
						}
					}
				}

				var keytextfilter = LibraryUtils.GenerateKeyTextFilter (textfilter);
				var result = (from x in histo where keytextfilter == null || LibraryUtils.MatchKeyTextFilter (keytextfilter, x.Value as LibraryPerformer, _env) select x).ToList ();

				clientcx.Post(()=>cb_result (result));
			});
		}
		/// <summary>
		/// This overload ignores the text filter and posts an empty list to the callback.
		/// </summary>
		public void GetTags (string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result)
		{
			Post ((clientcx)=>
			{
				clientcx.Post(()=>cb_result (Array.Empty<HistogramItem<string>>()));
			});
		}
		/// <summary>
		/// Unlike the mode-based facets, tags are always dropped from the one-shot search when any
		/// tag filter is set, and no priority items are passed. The text filter matches each value
		/// as a LibraryTag, without _env.
		/// </summary>
		public void GetTags (string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result)
		{
			Post ((clientcx)=>
			{
				// This new technique removes the selected tags from the search criteria when querying.

				List<LibraryTrack> tracks;
				if (_criteria.RequireTags.Count > 0 || _criteria.ExcludeTags.Count > 0)
				{
					var searchcriteria = _criteria.Clone ();
					searchcriteria.RequireTags.Clear ();
					searchcriteria.ExcludeTags.Clear ();
					tracks = _OneShotQuery (searchcriteria);
				}
				else
				{
					tracks = _OneShotQuery (_criteria);
				}

				var histo = new HistogramHelper<TagLite> (null);
				foreach (var track in tracks)
				{
					foreach (var tagname in track.Tags)
					{
						histo.Add (tagname);
					}
				}

				var keytextfilter = LibraryUtils.GenerateKeyTextFilter (textfilter);
				var result = (from x in histo where keytextfilter == null || LibraryUtils.MatchKeyTextFilter (keytextfilter, x.Value as LibraryTag) select x).ToList ();

				clientcx.Post(()=>cb_result (result));
			});
		}
		/// <summary>
		/// Labels come from each track's album, by name, so one album with label L and 12 matching
		/// tracks adds 12 to L's count.
		/// </summary>
		public void GetLabels (string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result)
		{
			Post ((clientcx)=>
			{
				List<LibraryTrack> tracks;
				if (_criteria.LabelsMode == CriteriaMode.Or)
				{
					tracks = _OneShotQuery (_criteria);
				}
				else
				{
					var searchcriteria = _criteria.Clone ();
					searchcriteria.RequireLabels.Clear ();
					searchcriteria.ExcludeLabels.Clear ();
					tracks = _OneShotQuery (searchcriteria);
				}

				var histo = new HistogramHelper<string> (_criteria.LabelsMode == CriteriaMode.Or ? _criteria.RequireLabels.Concat(_criteria.ExcludeLabels) : null);
				foreach (var track in tracks)
				{
					foreach (var label in track.Album.Labels)
					{
						histo.Add (label.Name);
					}
				}

				var keytextfilter = LibraryUtils.GenerateKeyTextFilter (textfilter);
				var result = (from x in histo where keytextfilter == null || LibraryUtils.MatchKeyTextFilter (keytextfilter, x.Value) select x).ToList ();

				clientcx.Post(()=>cb_result (result));
			});
		}
		/// <summary>
		/// In And mode all four genre lists are cleared for the search. In Or mode the priority
		/// items come only from the RequireGenres and ExcludeGenres names, looked up through
		/// _library.GetGenre. Unlike the other Get methods, this result is also sorted by
		/// descending count.
		/// </summary>
		public void GetGenres (string textfilter, ResultCallback<IList<HistogramItem<GenreLite>>> cb_result)
		{
			Post ((clientcx)=>
			{
				List<LibraryTrack> tracks;
				if (_criteria.GenresMode == CriteriaMode.Or)
				{
					tracks = _OneShotQuery (_criteria);
				}
				else
				{
					var searchcriteria = _criteria.Clone ();
					searchcriteria.RequireGenres.Clear ();
					searchcriteria.ExcludeGenres.Clear ();
					searchcriteria.RequireGenreObjects.Clear ();
					searchcriteria.ExcludeGenreObjects.Clear ();
					tracks = _OneShotQuery (searchcriteria);
				}

				var histo = new HistogramHelper<GenreLite> (_criteria.GenresMode == CriteriaMode.Or ? _criteria.RequireGenres.Concat(_criteria.ExcludeGenres).Select(x=>_library.GetGenre(x)) : null);
				foreach (var track in tracks)
				{
					foreach (var genre in track.Album.Genres.WithAncestry ())
					{
						histo.Add (genre);
					}
				}

				var keytextfilter = LibraryUtils.GenerateKeyTextFilter (textfilter);
				var result = (from x in histo where keytextfilter == null || LibraryUtils.MatchKeyTextFilter (keytextfilter, x.Value.Name) select x).OrderByDescending (x=>x.Count).ToList();

				clientcx.Post(()=>cb_result (result));
			});
		}
		/// <summary>
		/// ToplevelGenres and AllGenres are both filled from _genres_query in the same pass.
		/// </summary>
		public DataList<HistogramItem<GenreLite>> ToplevelGenres => _toplevelgenres;
		public DataList<HistogramItem<GenreLite>> AllGenres => _allgenres;
		public DataList<HistogramItem<int>> Years => _years;
		public DataList<HistogramItem<NullDate>> ImportDate => _importdate;
		public DataList<HistogramItem<NullDate>> PlayDate => _playdate;
		public DataList<HistogramItem<Broker.Api.Location>> Locations => _locations;
		public DataList<HistogramItem<int>> SampleRate => _samplerate;
		public DataList<HistogramItem<int>> LossyBitRate => _lossybitrate;
		public DataList<HistogramItem<int>> BitsPerSample => _bitspersample;
		public DataList<HistogramItem<string>> ChannelLayout => _channellayout;
		public DataList<HistogramItem<FileFormat>> FileFormat => _fileformat;
		public DataList<HistogramItem<int>> Ratings => _ratings;
		public DataList<HistogramItem<double>> LoudnessRange => _loudness_range;
		/// <summary>
		/// Each yes/no pair is rewritten together, from one pass over its facet's query.
		/// </summary>
		public int IsPickCount => _ispickcount;
		public int NotIsPickCount => _notispickcount;
		/// <summary>
		/// FilteredTotalCount reads the full-criteria query directly, so it reflects every filter,
		/// including the ones the facets drop.
		/// </summary>
		public int FilteredTotalCount => _client_query.Count;
		public int IsMQACount => _ismqacount;
		public int NotIsMQACount => _notismqacount;
		public int IsLiveCount => _islivecount;
		public int NotIsLiveCount => _notislivecount;
		public int HasLyricsCount => _haslyricscount;
		public int NotHasLyricsCount => _nothaslyricscount;
		public DataList<HistogramItem<int>> PlayCounts => _playcounts;

		/// <summary>
		/// Builds and runs a focus query once and returns its tracks; unlike _Query, nothing is
		/// registered with the query manager or kept.
		/// </summary>
		List<LibraryTrack> _OneShotQuery(TrackQueryCriteria criteria)
		{
			return new LibraryTrackFocusQuery (_library, _profileid, criteria).Perform ();
		}

		/// <summary>
		/// Creates a live query for the criteria under the current owner token of the media thread
		/// state. It hands the query to the library's query manager and adds it to _queries for the
		/// initial compute and for disposal. The Changed handler captures this query, so a change
		/// recomputes only the facets bound to it and then signals the change.
		/// </summary>
		Query<LibraryTrack, TrackLite, MediaThread> _Query (TrackQueryCriteria criteria)
		{
			var focusquery = new LibraryTrackFocusQuery (_library, _profileid, criteria);
			var query = new Query<LibraryTrack, TrackLite, MediaThread> (focusquery, SharedState<MediaThread>.CurrentOwnerToken, null, null, null);
			_library.QueryManager.Manage (query);
			_queries.Add (query);
			((Query<TrackLite>)query).Changed += (changedquery) =>
			{
				WriteBarrier ();
				_Compute (query);
				OnChanged ();
			};
			return query;
		}

		/// <summary>
		/// Lazily creates the histogram in the caller's local variable, so a facet's histogram
		/// exists only when its query is the one being computed. The priority items are used only
		/// at creation.
		/// </summary>
		HistogramHelper<TItem> _Ensure<TItem> (ref HistogramHelper<TItem> x, IEnumerable<TItem> priorityitems = null)
		{
			if (x == null)
			{
				x = new HistogramHelper<TItem> (priorityitems);
			}
			return x;
		}
		/// <summary>
		/// Rebuilds the facets bound to the given query in one pass over its tracks. Every
		/// histogram and count starts null; only those whose facet query is this query are created
		/// or set to zero, and the commit at the end writes back only non-null values. So a change
		/// in _tags_query leaves years, genres and the rest untouched, while a change in
		/// _client_query refreshes every facet aliased to it.
		/// </summary>
		void _Compute (Query<TrackLite> query)
		{
			HistogramHelper<GenreLite> toplevelgenreshisto = null;
			HistogramHelper<GenreLite> allgenreshisto = null;
			HistogramHelper<int> ratingshisto = null;
			HistogramHelper<int> playcountshisto = null;
			HistogramHelper<int> yearshisto = null;
			HistogramHelper<NullDate> importdatehisto = null;
			HistogramHelper<NullDate> playdatehisto = null;
			int? haslyricscount = null;
			int? nothaslyricscount = null;
			int? ispickcount = null;
			int? notispickcount = null;
			int? ismqacount = null;
			int? notismqacount = null;
			int? islivecount = null;
			int? notislivecount = null;
			HistogramHelper<Broker.Api.Location> locationshisto = null;
			HistogramHelper<int> samplerateshisto = null;
			HistogramHelper<int> lossybitrateshisto = null;
			HistogramHelper<int> bitspersamplehisto = null;
			HistogramHelper<string> channellayouthisto = null;
			HistogramHelper<FileFormat> fileformathisto = null;
			HistogramHelper<double> loudnessrangehisto = null;
			HistogramHelper<PerformerLite> firstcomposershisto = null;
			HistogramHelper<PerformerLite> firstperformershisto = null;
			HistogramHelper<PerformerLite> firstproductionhisto = null;
			HistogramHelper<string> firstlabelshisto = null;
			HistogramHelper<TagLite> tagshisto = null;
			if (_rating_query == query)
			{
				_Ensure(ref ratingshisto);
			}
			if (_playcounts_query == query)
			{
				_Ensure(ref playcountshisto);
			}
			if (_years_query == query)
			{
				_Ensure(ref yearshisto);
			}
			if (_importdate_query == query)
			{
				_Ensure(ref importdatehisto);
			}
			if (_playdate_query == query)
			{
				_Ensure(ref playdatehisto);
			}
			// The counts start at zero rather than null when this query owns the facet, so an
			// empty result commits zero instead of keeping the old count.
			if (_haslyrics_query == query)
			{
				haslyricscount = 0;
				nothaslyricscount = 0;
			}
			if (_ispick_query == query)
			{
				ispickcount = 0;
				notispickcount = 0;
			}
			if (_ismqa_query == query)
			{
				ismqacount = 0;
				notismqacount = 0;
			}
			if (_islive_query == query)
			{
				islivecount = 0;
				notislivecount = 0;
			}
			if (_locations_query == query)
			{
				_Ensure(ref locationshisto);
			}
			if (_samplerate_query == query)
			{
				_Ensure(ref samplerateshisto);
			}
			if (_lossybitrate_query == query)
			{
				_Ensure(ref lossybitrateshisto);
			}
			if (_bitspersample_query == query)
			{
				_Ensure(ref bitspersamplehisto);
			}
			if (_channellayout_query == query)
			{
				_Ensure(ref channellayouthisto);
			}
			if (_fileformat_query == query)
			{
				_Ensure(ref fileformathisto);
			}
			if (_loudness_range_query == query)
			{
				_Ensure(ref loudnessrangehisto);
			}
			if (_tags_query == query)
			{
				_Ensure(ref tagshisto);
			}
			if (_composers_query == query)
			{
				_Ensure (ref firstcomposershisto, _criteria.ComposersMode == CriteriaMode.Or ? _criteria.RequireComposers.Concat(_criteria.ExcludeComposers) : null);
			}
			if (_performers_query == query)
			{
				_Ensure (ref firstperformershisto, _criteria.PerformersMode == CriteriaMode.Or ? _criteria.RequirePerformers.Concat(_criteria.ExcludePerformers) : null);
			}
			if (_production_query == query)
			{
				_Ensure (ref firstproductionhisto, _criteria.ProductionMode == CriteriaMode.Or ? _criteria.RequireProduction.Concat(_criteria.ExcludeProduction) : null);
			}
			if (_labels_query == query)
			{
				_Ensure (ref firstlabelshisto, _criteria.LabelsMode == CriteriaMode.Or ? _criteria.RequireLabels.Concat(_criteria.ExcludeLabels) : null);
			}
			// Both genre histograms get the same priority items, recomputed from the criteria on
			// each call.
			if (_genres_query == query)
			{
				_Ensure (ref toplevelgenreshisto, _GenrePriorityItems());
				_Ensure (ref allgenreshisto, _GenrePriorityItems());
			}
			// Maps location ids to API locations, rebuilt on every compute from the library's
			// current locations. Tracks whose StorageBackendId is not a known location add nothing
			// to the locations histogram.
			var locationlookup = _library.State.Locations.Locations.ToDictionary (x=>x.LocationId, x=>(Broker.Api.Location)x);
			foreach (LibraryTrack track in query)
			{
				// Composers, performers and production skip name-only credits; labels add the
				// album's label names, and tags add every tag of the track.
				if (_composers_query == query)
				{
					foreach (var genre in track.GetComposers ())
					{
						if (!genre.IsNameOnly)
							firstcomposershisto.Add (genre);
					}
				}
				if (_performers_query == query)
				{
					foreach (var performer in track.GetPerformers ())
					{
						if (!performer.IsNameOnly)
							firstperformershisto.Add (performer);
					}
				}
				if (_production_query == query)
				{
					foreach (var performer in track.GetProduction ())
					{
						if (!performer.IsNameOnly)
							firstproductionhisto.Add (performer);
					}
				}
				if (_labels_query == query)
				{
					foreach (var label in track.Album.Labels)
					{
						firstlabelshisto.Add (label.Name);
					}
				}
				if (_tags_query == query)
				{
					foreach (var tag in track.Tags)
					{
						tagshisto.Add (tag);
					}
				}

				Broker.Api.Location location;
				if (_locations_query == query && locationlookup.TryGetValue (track.StorageBackendId, out location))
				{
					locationshisto.Add (location);
				}
				if (_samplerate_query == query && track.SampleRate.HasValue)
				{
					samplerateshisto.Add (track.SampleRate.Value);
				}
				if (_lossybitrate_query == query && track.LossyBitRate.HasValue)
				{
					lossybitrateshisto.Add (track.LossyBitRate.Value);
				}
				if (_bitspersample_query == query && track.BitsPerSample.HasValue)
				{
					bitspersamplehisto.Add (track.BitsPerSample.Value);
				}
				// Every track contributes to the channel layout facet, keyed by the display string
				// of its layout, so raw layouts that display alike share one entry.
				if (_channellayout_query == query)
				{
					channellayouthisto.Add (StreamChannelLayoutUtils.ToDisplayString (track.ChannelLayout));
				}
				// Service media is counted by the format mapped from its content source. Other
				// tracks count their API file format only when FileFormat has a value, so a
				// non-service track with no format adds nothing.
				if (_fileformat_query == query)
				{
					if (track.FileFormat.HasValue && !track.ContentSource.IsServiceMedia())
						fileformathisto.Add (track.ApiFileFormat.Value);
					if (track.ContentSource.IsServiceMedia())
						fileformathisto.Add (Zalsabex.Broker.Api.Utils.StreamingSourceToFileFormat(track.ContentSource));
				}
				if (_genres_query == query)
				{
					foreach (var genre in track.Album.GetToplevelGenres ())
					{
						toplevelgenreshisto.Add (genre);
					}
					foreach (var genre in track.Album.Genres.WithAncestry ())
					{
						allgenreshisto.Add (genre);
					}
				}
				// The year comes from the album date chosen by the criteria's ordering preference;
				// albums with no such date are skipped.
				if (_years_query == query && track.Album.GetDate(_criteria.Ordering.AlbumDatePreference).HasValue)
				{
					yearshisto.Add (track.Album.GetDate(_criteria.Ordering.AlbumDatePreference).Year);
				}
				// IncludeHidden selects GetLastPlay over GetLastPlayAggregated, and tracks with no
				// last play are left out.
				if (_playdate_query == query)
				{
					var playdate = _criteria.IncludeHidden ? track.GetLastPlay (_profileidguid) : track.GetLastPlayAggregated(_profileidguid);
					if (playdate != null)
						playdatehisto.Add (new NullDate(playdate.Value));
				}
				if (_importdate_query == query)
				{
					NullDate dt = track.ImportDate.ToNullDate ();
					if (dt != null)
						importdatehisto.Add (dt);
				}
				// Every track adds its play count, and a count of zero is added like any other
				// value.
				if (_playcounts_query == query)
				{
					var count = _criteria.IncludeHidden ? track.GetPlayCount (_profileidguid) : track.GetPlayCountAggregated (_profileidguid);
					playcountshisto.Add (count);
				}
				// Ratings are read from the album, so each track adds its album's rating.
				if (_rating_query == query)
				{
					ratingshisto.Add (track.Album.Rating);
				}
				// Values are rounded with Math.Round's default round-half-to-even rule, so 6.5
				// lands on 6 and 7.5 lands on 8.
				if (_loudness_range_query == query && track.LoudnessRange != null)
				{
					loudnessrangehisto.Add (Math.Round (track.LoudnessRange.Value));
				}

				if (_ispick_query == query)
				{
					if (track.IsPick)
					{
						ispickcount = ispickcount.GetValueOrDefault() + 1;
					}
					else
					{
						notispickcount = notispickcount.GetValueOrDefault() + 1;
					}
				}
				// A track counts on the yes side when MQASampleRate is not null and on the no side
				// otherwise.
				if (_ismqa_query == query)
				{
					if (track.MQASampleRate != null)
					{
						ismqacount = ismqacount.GetValueOrDefault() + 1;
					}
					else
					{
						notismqacount = notismqacount.GetValueOrDefault() + 1;
					}
				}
				if (_islive_query == query)
				{
					if (track.IsLive)
					{
						islivecount = islivecount.GetValueOrDefault() + 1;
					}
					else
					{
						notislivecount = notislivecount.GetValueOrDefault() + 1;
					}
				}
				if (_haslyrics_query == query)
				{
					if (track.HasLyrics)
					{
						haslyricscount = haslyricscount.GetValueOrDefault () + 1;
					}
					else
					{
						nothaslyricscount = nothaslyricscount.GetValueOrDefault () + 1;
					}
				}
			}

			// ensure common ratings are visible
			if (ratingshisto != null)
			{
				// This runs after the track loop and only when the ratings facet belongs to this
				// query; the ratings list is then committed in ascending value order.
				foreach (var i in new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 })
				{
					ratingshisto.Ensure (i);
				}
			}

			// commit results
			if (locationshisto != null)
				_locations.Replace (locationshisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value.Name));
			// Named facets are ordered by descending count, then by name; numeric facets are
			// ordered by value; import and play dates are committed in histogram order.
			if (toplevelgenreshisto != null)
				_toplevelgenres.Replace (toplevelgenreshisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value.Name));
			if (allgenreshisto != null)
				_allgenres.Replace (allgenreshisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value.Name));
			if (ratingshisto != null)
				_ratings.Replace (ratingshisto.OrderBy (x => x.Value));
			if (loudnessrangehisto != null)
				_loudness_range.Replace (loudnessrangehisto.OrderBy (x => x.Value));
			if (playcountshisto != null)
				_playcounts.Replace (playcountshisto.OrderBy (x => x.Value));
			if (yearshisto != null)
				_years.Replace (yearshisto.OrderBy (x => x.Value));
			if (importdatehisto != null)
				_importdate.Replace (importdatehisto);
			if (playdatehisto != null)
				_playdate.Replace (playdatehisto);
			if (haslyricscount != null)
				_haslyricscount = haslyricscount.Value;
			if (nothaslyricscount != null)
				_nothaslyricscount = nothaslyricscount.Value;
			if (ispickcount != null)
				_ispickcount = ispickcount.Value;
			if (notispickcount != null)
				_notispickcount = notispickcount.Value;
			if (ismqacount != null)
				_ismqacount = ismqacount.Value;
			if (notismqacount != null)
				_notismqacount = notismqacount.Value;
			if (islivecount != null)
				_islivecount = islivecount.Value;
			if (notislivecount != null)
				_notislivecount = notislivecount.Value;
			if (samplerateshisto != null)
				_samplerate.Replace (samplerateshisto.OrderBy (stsh=>stsh.Value));
			if (lossybitrateshisto != null)
				_lossybitrate.Replace (lossybitrateshisto.OrderBy (stsh=>stsh.Value));
			if (bitspersamplehisto != null)
				_bitspersample.Replace (bitspersamplehisto.OrderBy (stsh=>stsh.Value));
			if (channellayouthisto != null)
				_channellayout.Replace (channellayouthisto.OrderBy (stsh=>stsh.Value));
			if (fileformathisto != null)
				_fileformat.Replace (fileformathisto.OrderByDescending (futh=>futh.Count).ThenBy (futh=>futh.Value));
			// The composer, performer, production and label lists keep entries with a positive
			// count and take the first 20 after sorting. With 30 composers, only the 20 most
			// frequent are published, ties broken by name. The tags list has no cap.
			if (firstcomposershisto != null)
				_firstcomposers.Replace (firstcomposershisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value.Name).Where (x=>x.Count > 0).Take (20));
			if (firstperformershisto != null)
				_firstperformers.Replace (firstperformershisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value.Name).Where (x => x.Count > 0).Take (20));
			if (firstproductionhisto != null)
				_firstproduction.Replace (firstproductionhisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value.Name).Where (x=>x.Count > 0).Take (20));
			if (firstlabelshisto != null)
				_firstlabels.Replace (firstlabelshisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value).Where (x=>x.Count > 0).Take (20));
			if (tagshisto != null)
				_tags.Replace (tagshisto.OrderByDescending (x => x.Count).ThenBy (x => x.Value.Name).Where (x=>x.Count > 0));
		}

		/// <summary>
		/// Static, so one Event object is shared by all instances. Handlers are added, removed and
		/// fired through the instance's base-class methods, which are given this shared event.
		/// </summary>
		static Event<Action<TrackQueryInfo>> ChangedEvent = new Event<Action<TrackQueryInfo>>();
		readonly Library _library;
		readonly Sooid _profileid;
		/// <summary>
		/// Guid form of the profile id, used for the per-profile last-play and play-count lookups.
		/// </summary>
		readonly Guid _profileidguid;
		/// <summary>
		/// Kept for the life of the object; priority items, one-shot searches and the play lookups
		/// all read it.
		/// </summary>
		readonly TrackQueryCriteria _criteria;
		readonly SortEnv _env;

		int _ispickcount;
		int _notispickcount;
		int _ismqacount;
		int _notismqacount;
		int _islivecount;
		int _notislivecount;
		int _haslyricscount;
		int _nothaslyricscount;
		/// <summary>
		/// The full-criteria query. Each facet query field below holds either this same object or a
		/// separate query with one facet's filter cleared.
		/// </summary>
		Query<LibraryTrack, TrackLite, MediaThread> _client_query;

		/// <summary>
		/// Every query created by _Query, in creation order; the constructor computes them and
		/// Dispose disposes them.
		/// </summary>
		readonly List<Query<TrackLite>> _queries = new List<Query<TrackLite>>();
		readonly SharedList<HistogramItem<Broker.Api.Location>> _locations = new SharedList<HistogramItem<Broker.Api.Location>> ();
		readonly SharedList<HistogramItem<string>> _labels = new SharedList<HistogramItem<string>>();
		readonly SharedList<HistogramItem<GenreLite>> _toplevelgenres = new SharedList<HistogramItem<GenreLite>> ();
		readonly SharedList<HistogramItem<GenreLite>> _allgenres = new SharedList<HistogramItem<GenreLite>> ();
		readonly SharedList<HistogramItem<int>> _years = new SharedList<HistogramItem<int>> ();
		readonly SharedList<HistogramItem<NullDate>> _importdate = new SharedList<HistogramItem<NullDate>> ();
		readonly SharedList<HistogramItem<NullDate>> _playdate = new SharedList<HistogramItem<NullDate>> ();
		readonly SharedList<HistogramItem<int>> _playcounts = new SharedList<HistogramItem<int>> ();
		readonly SharedList<HistogramItem<int>> _samplerate = new SharedList<HistogramItem<int>> ();
		readonly SharedList<HistogramItem<int>> _lossybitrate = new SharedList<HistogramItem<int>> ();
		readonly SharedList<HistogramItem<int>> _bitspersample = new SharedList<HistogramItem<int>> ();
		readonly SharedList<HistogramItem<string>> _channellayout = new SharedList<HistogramItem<string>> ();
		readonly SharedList<HistogramItem<FileFormat>> _fileformat  = new SharedList<HistogramItem<FileFormat>> ();
		readonly SharedList<HistogramItem<int>> _ratings = new SharedList<HistogramItem<int>> ();
		readonly SharedList<HistogramItem<double>> _loudness_range = new SharedList<HistogramItem<double>> ();
		readonly SharedList<HistogramItem<PerformerLite>> _firstcomposers = new SharedList<HistogramItem<PerformerLite>> ();
		readonly SharedList<HistogramItem<PerformerLite>> _firstperformers = new SharedList<HistogramItem<PerformerLite>> ();
		readonly SharedList<HistogramItem<PerformerLite>> _firstproduction = new SharedList<HistogramItem<PerformerLite>> ();
		readonly SharedList<HistogramItem<TagLite>> _tags = new SharedList<HistogramItem<TagLite>> ();
		readonly SharedList<HistogramItem<string>> _firstlabels = new SharedList<HistogramItem<string>> ();

		/// <summary>
		/// _Compute compares these fields by reference to decide which facets a query feeds.
		/// </summary>
		Query<TrackLite> _locations_query;
		Query<TrackLite> _years_query;
		Query<TrackLite> _importdate_query;
		Query<TrackLite> _playdate_query;
		Query<TrackLite> _rating_query;
		Query<TrackLite> _ispick_query;
		Query<TrackLite> _ismqa_query;
		Query<TrackLite> _islive_query;
		Query<TrackLite> _haslyrics_query;
		Query<TrackLite> _playcounts_query;
		Query<TrackLite> _samplerate_query;
		Query<TrackLite> _lossybitrate_query;
		Query<TrackLite> _loudness_range_query;
		Query<TrackLite> _bitspersample_query;
		Query<TrackLite> _channellayout_query;
		Query<TrackLite> _fileformat_query;
		Query<TrackLite> _tags_query;
		Query<TrackLite> _composers_query;
		Query<TrackLite> _performers_query;
		Query<TrackLite> _production_query;
		Query<TrackLite> _labels_query;
		Query<TrackLite> _genres_query;

		/// <summary>
		/// Fires ChangedEvent with this instance. It is called after the initial computation and
		/// after each query recompute.
		/// </summary>
		internal void OnChanged()
		{
			FireEvent (ChangedEvent, h => h (this));
		}
		public event Action<Broker.Api.TrackQueryInfo> Changed
		{
			add
			{
				AddHandler(ChangedEvent, value);
			}
			remove
			{
				RemoveHandler(ChangedEvent, value);
			}
		}

		/// <summary>
		/// Disposal is posted rather than done at once. It disposes every live query, then clears
		/// the list, so a later Dispose finds nothing to dispose.
		/// </summary>
		public void Dispose ()
		{
			Post((clientcx)=>
			{
				foreach (var query in _queries)
				{
					((IDisposable)query).Dispose ();
				}
				_queries.Clear();
			});
		}

		/// <summary>
		/// Priority items for both genre histograms. Returns null unless genres are in Or mode;
		/// otherwise it returns the library genres named by the required and excluded genre objects
		/// and genre names together.
		/// </summary>
		IEnumerable<LibraryGenre> _GenrePriorityItems()
		{
			if (_criteria.GenresMode != CriteriaMode.Or)return null;
			return _library.GetGenres(_criteria.RequireGenreObjects.Select(x=>x.Name).Concat(_criteria.ExcludeGenreObjects.Select(x=>x.Name)).Concat(_criteria.RequireGenres).Concat(_criteria.ExcludeGenres));
		}
	}
}
