/*
 * Loads one album through the broker library and derives views of it: album-wide credits, a
 * filtered track listing, per-work performance counts and facet histograms for the filter
 * controls. method_load requests the album, and ev_result swaps it in, subscribes to its Deleted
 * and Changed events, recomputes, reports the status and a base64 persistent id to the caller, and
 * runs the lazy handler once loading has finished. ComputeTrackInfo turns the filter properties
 * into a FilterCriteria snapshot, filters the tracks into a TrackListing, fetches or reuses work
 * counts, and builds a FilterInfo. The filter property setters only store the value and notify the
 * root, while method_reload and the subscribed events recompute. method_discard undoes the
 * constructor's subscriptions and releases the album.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using CalriRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using System.Text.RegularExpressions;
using System;
using QuameRio;
using Zalsabex;
using Zalsabex.Search.Utils;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// One instance can serve several loads: method_load resets the per-load flags each time, and
	/// the subscriptions made in the constructor last until method_discard.
	/// </summary>
	public class AlbumDetail
	{
		/// <summary>
		/// The basic flag makes method_load request GetAlbumMode.Basic and makes ComputeTrackInfo
		/// skip the work-count pass. BrokerAccount.CurrentProfileChanged and BoxSetsBit.Changed are
		/// static events, so they hold a reference to this instance until method_discard removes
		/// the handlers.
		/// </summary>
		public AlbumDetail(RootBase root, bool basic = false)
		{
			_root = root;
			this._basic = basic;
			_root.ShowHiddenChanged += ev_show_hidden_changed;
			BrokerAccount.CurrentProfileChanged += ev_current_profile_changed;
			BoxSetsBit.Changed+=ev_boxsets_bit_changed;
		}

		/// <summary>
		/// This handler and the two below recompute only the track side (listing, work counts,
		/// facets), not the album credits.
		/// </summary>
		private void ev_show_hidden_changed()
		{
			ComputeTrackInfo();
		}

		private void ev_current_profile_changed()
		{
			ComputeTrackInfo();
		}

		private void ev_boxsets_bit_changed(BitsManagement.Bit a)
		{
			ComputeTrackInfo();
		}

		/// <summary>
		/// Only one handler is kept, and a later call replaces the earlier one. It runs at most
		/// once per load, when the album is no longer loading: either right after the load callback
		/// in ev_result, or later from ev_lazy_changed.
		/// </summary>
		public void method_register_lazy_handler(Action cb)
		{
			_lazyhandler = cb;
		}

		/// <summary>
		/// The flags are reset before the request, so property_is_loaded and property_deleted read
		/// false until ev_result reports success. The NotifyChanged at the end publishes this reset
		/// state. The result reaches ev_result, which passes it on to cb.
		/// </summary>
		public void method_load(AlbumBase album, bool showperformances, Action<string, string> cb, Action<AlbumBase> replacedcb)
		{
			_deleted = false;
			_lazyworkdone = false;
			_isloaded = false;
			_showperformances = showperformances;
			_replacedcb = replacedcb;

			// Basic mode passes GetAlbumMode.Basic, and the full path uses the library's default
			// overload.
			if (_basic)
			{
				_root.Broker.Library.GetAlbum(album, GetAlbumMode.Basic,
					(Result<Album> res) => ev_result(res, cb)
				);
			}
			else
			{
				_root.Broker.Library.GetAlbum(album,
					(Result<Album> res) => ev_result(res, cb)
				);
			}

			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Hands cb the AlbumBrowser itself, typed as object, once it first raises Loaded. ld is
		/// declared as null first so the delegate can refer to itself and unsubscribe, which means
		/// cb runs only once even if the browser loads again later. The handler is attached before
		/// Refresh so a Loaded raised during Refresh is not missed.
		/// </summary>
		public void method_get_albums(Album a , GetAlbumsMode mode, AlbumDatePreference datepref, AlbumOrdering ordering, OrderingDirection direction, Action<object> cb)
		{

			var browser = new AlbumBrowser(_root, a, mode, ordering, direction, datepref);

			DataSourceChangedDelegate ld = null;
			ld = delegate(IDataSource b)
			{
				browser.Loaded -= ld;
				cb.Invoke(browser);
			}
			;
			browser.Loaded += ld;
			browser.Refresh();
		}

		/// <summary>
		/// On failure, or on success with a null value, cb gets the status and a null id, and the
		/// current album and derived state are left as they were.
		/// </summary>
		void ev_result(Result<Album> result, Action<string, string> cb)
		{
			if (result.IsSuccess && result.Value != null)
			{
				Album a = result.Value;

				// The old album's handlers are detached first so its events stop driving this
				// instance. It is destroyed only when the library returned a different object,
				// because destroying the same instance would tear down the album about to be used.
				if (_album != null)
				{
					_album.Deleted -= ev_deleted;
					_album.Changed -= ev_changed;
					_album.Changed -= ev_lazy_changed;
					if (_album != a)
						_album.Destroy();
				}
				// The credits summary is rebuilt for every successful result, since it is built
				// from the album object.
				if (_creditsummary != null)
					_creditsummary.Dispose();
				_album = a;
				_creditsummary = new AlbumCreditsSummary(_album);

				// Both computations run before the new handlers are attached and before cb, so the
				// caller sees populated credits, listing and facets.
				ComputeAlbumInfo();
				ComputeTrackInfo();

				a.Deleted += ev_deleted;
				a.Changed += ev_changed;

				// If the album is already fully loaded, the lazy handler is signalled after cb.
				// Otherwise ev_lazy_changed watches Changed until IsLoading turns false.
				bool signal = false;
				if (!a.IsLoading)
				{
					_lazyworkdone = true;
					signal = true;
				}
				else
				{
					a.Changed += ev_lazy_changed;
				}
				_isloaded = true;
				_root.NotifyChanged(this);

				// The second argument is the album's persistent id, converted with ToBinary and
				// encoded as base64.
				cb.Invoke(result.Status, Convert.ToBase64String(a.PersistentAlbumId.ToBinary()));

				if (signal)
				{
					if (_lazyhandler != null)
						_lazyhandler.Invoke();
				}
			}
			else
			{
				cb.Invoke(result.Status, null);
			}
		}

		/// <summary>
		/// Marks the detail deleted and notifies. When the library supplies a replacement and a
		/// replaced callback was registered in method_load, the replacement is handed on so the
		/// caller can load it. _album itself is left in place.
		/// </summary>
		void ev_deleted(Album a, AlbumBase newobj)
		{
			_deleted = true;
			_root.NotifyChanged(this);

			if (newobj != null && _replacedcb != null)
				_replacedcb.Invoke(newobj);
		}

		/// <summary>
		/// Every change to the album rebuilds both the credits and the track side.
		/// </summary>
		void ev_changed(AlbumLite a)
		{
			ComputeAlbumInfo();
			ComputeTrackInfo();
		}

		/// <summary>
		/// _lazyworkdone keeps the handler to one call per load. The subscription stays after that
		/// call and is only removed by the next ev_result or by method_discard.
		/// </summary>
		void ev_lazy_changed(AlbumLite a)
		{
			if (!_lazyworkdone)
			{
				if (!_album.IsLoading)
				{
					_lazyworkdone = true;
					if (_lazyhandler != null)
						_lazyhandler.Invoke();
				}
			}
		}

		/// <summary>
		/// Detaches the constructor's and the album's handlers, destroys the album and disposes the
		/// credits summary. The listing, credits and filter info computed earlier stay readable
		/// through their properties.
		/// </summary>
		public void method_discard()
		{
			_root.ShowHiddenChanged -= ev_show_hidden_changed;
			BrokerAccount.CurrentProfileChanged -= ev_current_profile_changed;
			BoxSetsBit.Changed-=ev_boxsets_bit_changed;
			

			if (_album != null)
			{
				_album.Deleted -= ev_deleted;
				_album.Changed -= ev_changed;
				_album.Changed -= ev_lazy_changed;

				_album.Destroy();
				_album = null;
			}

			if (_creditsummary != null)
				_creditsummary.Dispose();

			_replacedcb = null;
			_lazyhandler = null;
			_isloaded = false;
		}

		/// <summary>
		/// Builds _credits from three sources joined in order: the album's own credits, a Composer
		/// credit for every composer of each track's performed work (unknown composers dropped),
		/// and every track's own credits. Duplicates are kept. For example, two tracks of one work
		/// by one composer add two composer credits. _credits is null when there is no album, when
		/// the combined list is empty, or when brooexposure_BROKERAlbumLite.property_get_is_show
		/// reports true.
		/// </summary>
		void ComputeAlbumInfo()
		{
			if (_album != null)
			{
				IEnumerable<Credit>	creds = _album.Credits;
				
				// The Concat chain is lazy, and ToArray below runs it once.
				if(_album.Tracks!=null)
					creds=creds.Concat(_album.Tracks.Where(t=>t.Performance!=null).SelectMany(t=>(t.Performance.Work.Composers.Select(p=> new Credit(p,"Composer",CreditType.Composer))).Where(x=>x.Performer.IsUnknownComposer==false)));

				creds = creds.Concat(_album.Tracks.SelectMany(t => t.Credits));

				var trackcredits = creds.ToArray();
				if(trackcredits.Length > 0 && brooexposure_BROKERAlbumLite.property_get_is_show(_album)==false)
					_credits = new Credits(trackcredits);
				else
					_credits = null;
			}
			else
				_credits = null;
		}

		#region Filtering

		public bool property_is_classical {get; set;}

		/// <summary>
		/// Snapshots the current filter properties and the Filterable require/exclude lists into a
		/// FilterCriteria. The snapshot is then used three ways: to filter the listing, to decide
		/// which lines need work counts, and to build the facet histograms.
		/// </summary>
		void ComputeTrackInfo()
		{
			var criteria = new FilterCriteria()
			{
				IsClassical = property_is_classical,
				TextFilter = TextFilter, RequireIsFavorite = RequireIsFavorite, RequireIsLive = RequireIsLive, RequireIsPick = RequireIsPick,
				RequirePeople = People.ToRequireList(),  ExcludePeople = People.ToExcludeList(),
				RequireComposers = Composers.ToRequireList(),  ExcludeComposers = Composers.ToExcludeList(),
				RequireConductors = Conductors.ToRequireList(),  ExcludeConductors = Conductors.ToExcludeList(),
				RequireEnsembles = Ensembles.ToRequireList(),  ExcludeEnsembles = Ensembles.ToExcludeList(),
				RequirePerformers = Performers.ToRequireList(),  ExcludePerformers = Performers.ToExcludeList(),
				RequireProducers = Producers.ToRequireList(),  ExcludeProducers = Producers.ToExcludeList(),
				RequireWorks = Works.ToRequireList(),  ExcludeWorks = Works.ToExcludeList(),
				RequireDiscs = Discs.ToRequireList(),
				PeopleMode = PeopleMode, ComposersMode = ComposersMode, ConductorsMode = ConductorsMode,
				EnsemblesMode = EnsemblesMode, PerformersMode = PerformersMode, ProducersMode = ProducersMode,
				WorksMode = WorksMode
			};

			if (_album != null)
			{

				// Tracks on discs whose title matches the text filter pass the text test outright
				// in Accepts.
				criteria.TextMatchedDiscs = FilterCriteria.DiscsMatchingTitle(_album.Discs,this.TextFilter);
				property_is_classical = _album.Genres.Any(x=>x=="Classical");
				// The filtered sequence is lazy and is evaluated by TrackListing, which receives
				// the whole album alongside it.
				var filtered = _album.Tracks.Where(x=>criteria.Accepts(x));

				_tracklisting = new TrackListing(_root, _album, filtered);
				_tracklisting.ComputeTrackInfo(_showperformances);
			}

			// Collects the WorkId of every non-MediaTitle line that has a performance, in listing
			// order and with repeats. For example, lines for works 7, 7 and 9 give [7, 7, 9]. Each
			// such line is also notified so it can redraw.
			if (_album != null && this._basic==false)
			{
				// Work counts
				var workids = new List<long>();
				foreach(var trackline in _tracklisting.property_tracklines)
				{
					if( trackline.LineType != "MediaTitle" && trackline.Track.Performance != null )
					{
						var work = trackline.Track.Performance.Work;
						workids.Add(work.WorkId);
						_root.NotifyChanged(trackline);
					}
				}

				// Any setting value other than the exact string "false", including a missing one,
				// turns on complete-performance counting.
				var only_complete_performances = RootBase.Instance.Settings.Get("work_details_only_complete_performances") != "false";
				
				// A new request is made only when the work-id sequence differs from the previous
				// one: [7, 7, 9] against [7, 9] differs, while the same ids in the same order
				// reuse the cache. The cached ids are replaced before the request, so a recompute
				// while it is pending takes the cached branch.
				if(workids.SequenceEqual(_cached_work_ids) == false)
				{
					_cached_work_ids = workids;
					// On failure the previous counts are kept. ToDictionary throws if the result
					// holds two entries for one WorkId. The loop walks whatever listing is current
					// when the callback runs, which may be newer than the one that made the
					// request.
					_album.GetWorkCounts(GetWorkCountsMode.All, only_complete_performances, (Result<DataList<WorkCounts>> result)=>
					{
						if( result.IsSuccess == false )
							return;
						_cached_work_counts = result.Value.ToDictionary(x => x.Work.WorkId, x => x);

						if( _cached_work_counts == null )
							return;

						foreach(var trackline in _tracklisting.property_tracklines)
						{
							if( trackline.LineType != "MediaTitle" && trackline.Track.Performance != null )
							{
								var work = trackline.Track.Performance.Work;

								WorkCounts cnt;
								if(_cached_work_counts.TryGetValue(work.WorkId, out cnt))
								{
									// Complete counts are shown only when the setting is on and
									// the work has at least one complete performance. For example,
									// TotalCompleteCount 0 with TotalCount 5 shows 5 and the plain
									// library count.
									if(only_complete_performances && cnt.TotalCompleteCount > 0)
									{
										trackline.property_total_performance_count = cnt.TotalCompleteCount;
										trackline.property_library_performance_count = cnt.LibraryCompleteCount;
									}
									else
									{
										trackline.property_total_performance_count = cnt.TotalCount;
										trackline.property_library_performance_count = cnt.LibraryCount;
									}
								}
								else
								{
									// A work missing from the result shows zero in both counts.
									trackline.property_total_performance_count = 0;
									trackline.property_library_performance_count = 0;
								}

								_root.NotifyChanged(trackline);
							}
						}
					});
				}
				else
				{
					// Applies the cached counts to the freshly built listing, using the same rules
					// as the callback. The cache starts as an empty dictionary, so before any
					// result arrives every counted line gets zero.
					if( _cached_work_counts != null )
					{
						foreach(var trackline in _tracklisting.property_tracklines)
						{
							if( trackline.LineType != "MediaTitle" && trackline.Track.Performance != null )
							{
								var work = trackline.Track.Performance.Work;

								WorkCounts cnt;
								if(_cached_work_counts.TryGetValue(work.WorkId, out cnt))
								{
									if(only_complete_performances && cnt.TotalCompleteCount > 0)
									{
										trackline.property_total_performance_count = cnt.TotalCompleteCount;
										trackline.property_library_performance_count = cnt.LibraryCompleteCount;
									}
									else
									{
										trackline.property_total_performance_count = cnt.TotalCount;
										trackline.property_library_performance_count = cnt.LibraryCount;
									}
								}
								else
								{
									trackline.property_total_performance_count = 0;
									trackline.property_library_performance_count = 0;
								}

								_root.NotifyChanged(trackline);
							}
						}
					}
				}
			}

			// The facet counts are built from all of the album's tracks, not the filtered ones, so
			// FilterInfo can count under relaxed criteria.
			_root.NotifyChanged(this);

			if (_album != null)
			{
				this.property_filter_info = new FilterInfo(_album, criteria, _album.Tracks);
			}
		}

		/// <summary>
		/// A self-contained snapshot of every filter setting, with Accepts deciding each track. The
		/// fields are public and mutable, and Clone gives the copy its own lists so FilterInfo can
		/// relax one facet at a time.
		/// </summary>
		public class FilterCriteria
		{
			public bool IsClassical;
			public string TextFilter;
			public bool RequireIsFavorite, RequireIsLive, RequireIsPick;
			public CriteriaMode PeopleMode, ComposersMode, ConductorsMode, EnsemblesMode, PerformersMode, ProducersMode, WorksMode;
			/// <summary>
			/// Cache for the compiled key filter, keyed by the TextFilter string it was built from.
			/// </summary>
			private string _key_text_filter_source; 
			private Regex _key_text_filter;

			public List<int> RequireDiscs = new List<int>();
			public HashSet<int> TextMatchedDiscs = new HashSet<int>();
			public List<PerformerLite> RequirePeople = new List<PerformerLite>();
			public List<PerformerLite> RequireComposers = new List<PerformerLite>();
			public List<PerformerLite> RequireConductors = new List<PerformerLite>();
			public List<PerformerLite> RequireEnsembles = new List<PerformerLite>();
			public List<PerformerLite> RequirePerformers = new List<PerformerLite>();
			public List<PerformerLite> RequireProducers = new List<PerformerLite>();
			public List<WorkLite> RequireWorks = new List<WorkLite>();

			public List<PerformerLite> ExcludePeople = new List<PerformerLite>();
			public List<PerformerLite> ExcludeComposers = new List<PerformerLite>();
			public List<PerformerLite> ExcludeConductors = new List<PerformerLite>();
			public List<PerformerLite> ExcludeEnsembles = new List<PerformerLite>();
			public List<PerformerLite> ExcludePerformers = new List<PerformerLite>();
			public List<PerformerLite> ExcludeProducers = new List<PerformerLite>();
			public List<WorkLite> ExcludeWorks = new List<WorkLite>();

			/// <summary>
			/// Rebuilds the regex only when TextFilter differs in value from the last source. The
			/// source starts null, so the first call always builds one. Accepts calls this only for
			/// non-blank text, so Trim never sees null there.
			/// </summary>
			private Regex KeyTextFilter()
			{
				if (_key_text_filter_source!=TextFilter)
				{
					_key_text_filter = TextFilterHelper.GenerateKeyTextFilter(TextFilter.Trim(),false);
					_key_text_filter_source = TextFilter;
				}
				return _key_text_filter;
			}

			/// <summary>
			/// The mutator works on the copy, and the original's lists are untouched because Clone
			/// gives the copy its own lists.
			/// </summary>
			public FilterCriteria CloneWith(Action<FilterCriteria> mutator)
			{
				var c = Clone();
				mutator(c);
				return c;
			}

			/// <summary>
			/// MemberwiseClone is shallow. The list fields are then replaced with copies so that
			/// clearing them on the clone leaves this instance alone. TextMatchedDiscs, the cached
			/// regex and the list elements themselves stay shared.
			/// </summary>
			public FilterCriteria Clone()
			{
				var f = (FilterCriteria)MemberwiseClone();

				f.RequirePeople = RequirePeople.ToList();
				f.RequireComposers = RequireComposers.ToList();
				f.RequireConductors = RequireConductors.ToList();
				f.RequireEnsembles = RequireEnsembles.ToList();
				f.RequirePerformers = RequirePerformers.ToList();
				f.RequireProducers = RequireProducers.ToList();
				f.RequireWorks = RequireWorks.ToList();
				f.RequireDiscs = RequireDiscs.ToList();
				f.ExcludePeople = ExcludePeople.ToList();
				f.ExcludeComposers = ExcludeComposers.ToList();
				f.ExcludeConductors = ExcludeConductors.ToList();
				f.ExcludeEnsembles = ExcludeEnsembles.ToList();
				f.ExcludePerformers = ExcludePerformers.ToList();
				f.ExcludeProducers = ExcludeProducers.ToList();
				f.ExcludeWorks = ExcludeWorks.ToList();
				f.RequireDiscs = RequireDiscs.ToList();

				return f;
			}

			/// <summary>
			/// Returns an empty set when BoxSetsBit is disabled or discs is null. Otherwise
			/// DiscTitleFilter.Matching receives (MediaNumber, Title) pairs and returns the disc
			/// numbers it matches.
			/// </summary>
			public static HashSet<int> DiscsMatchingTitle(IEnumerable<Disc> discs, string textfilter)
			{
				if (BoxSetsBit.Enabled==false || discs==null)
					return new HashSet<int>();
				return DiscTitleFilter.Matching(discs.Select(d => (d.MediaNumber, d.Title)),textfilter);
			}

			/// <summary>
			/// The checks run in order and the first failure returns false. The text test, run when
			/// the text is non-blank, is skipped for discs in TextMatchedDiscs. Otherwise it needs
			/// a match on the track's filter key, the work title, or the localized filter key of a
			/// composer, conductor, ensemble or main-performer credit. In the disc check, every
			/// RequireDiscs entry must be 0 or the track's MediaNumber. So [0] accepts all tracks,
			/// [2] only disc 2, and [2, 3] none.
			/// </summary>
			public bool Accepts(Track track)
			{
				if (!string.IsNullOrWhiteSpace(TextFilter))
				{
					if (!this.TextMatchedDiscs.Contains(track.MediaNumber))
					{
						var keyfilter = this.KeyTextFilter();

						if (!TextFilterHelper.MatchKeyTextFilterFast(keyfilter, track.FilterKey)
						&& !TextFilterHelper.MatchKeyTextFilter(keyfilter, track.Performance?.Work.Title)
						&& !track.Credits.Any(cred => (cred.Type == CreditType.Composer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble || cred.Type == CreditType.MainPerformer) && TextFilterHelper.MatchKeyTextFilter(keyfilter, RootBase.Instance.Localization.GetPerformerFilterKey(cred.Performer))))
							return false;
					}
				}

				//
				// Now the other filter criteria that must be satisfied for ALL tracks.
				//	First the disc requirements.
				//
				if (this.RequireDiscs.Count > 0 && !this.RequireDiscs.All(x => x == 0 || x == track.MediaNumber))
					return false;

				//
				//	Now the "require" stuff
				//
				if (RequireIsFavorite)
				{
					if (track.GetIsFavorite()==false)
						return false;
				}
				if (RequireIsPick)
				{
					if (!track.IsPick)
						return false;
				}
				if (RequireIsLive)
				{
					if (!track.IsLive)
						return false;
				}

				// Classical albums check composers, ensembles, conductors, performers, producers,
				// works and people. Otherwise only composers, performers, producers and people are
				// checked, so ensemble, conductor and work selections have no effect.
				if (this.IsClassical)
				{
					//
					// A classical release
					//
					if (this.ComposersMode == CriteriaMode.And)
					{
						if (RequireComposers.Count > 0 && !RequireComposers.All(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
						if (ExcludeComposers.Count > 0 && ExcludeComposers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequireComposers.Count > 0 && !RequireComposers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
						if (ExcludeComposers.Count > 0 && ExcludeComposers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
					}

					if (this.EnsemblesMode == CriteriaMode.And)
					{
						if (RequireEnsembles.Count > 0 && !RequireEnsembles.All(p => track.Credits.Any(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
							return false;
						if (ExcludeEnsembles.Count > 0 && ExcludeEnsembles.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequireEnsembles.Count > 0 && !RequireEnsembles.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
							return false;
						if (ExcludeEnsembles.Count > 0 && ExcludeEnsembles.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
							return false;
					}

					if (this.ConductorsMode == CriteriaMode.And)
					{
						if (RequireConductors.Count > 0 && !RequireConductors.All(p => track.Credits.Any(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
							return false;
						if (ExcludeConductors.Count > 0 && ExcludeConductors.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequireConductors.Count > 0 && !RequireConductors.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
							return false;
						if (ExcludeConductors.Count > 0 && ExcludeConductors.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
							return false;
					}

					if (this.PerformersMode == CriteriaMode.And)
					{
						// The performer role covers main performers, performers, conductors and
						// ensembles alike.
						if (RequirePerformers.Count > 0 && !RequirePerformers.All(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
						if (ExcludePerformers.Count > 0 && ExcludePerformers.Any(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequirePerformers.Count > 0 && !RequirePerformers.Any(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
						if (ExcludePerformers.Count > 0 && ExcludePerformers.Any(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
					}

					if (this.ProducersMode == CriteriaMode.And)
					{
						if (RequireProducers.Count > 0 && !RequireProducers.All(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
						if (ExcludeProducers.Count > 0 && ExcludeProducers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequireProducers.Count > 0 && !RequireProducers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
						if (ExcludeProducers.Count > 0 && ExcludeProducers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
					}

					// A track has one work, so both modes test the same list membership. A track
					// without a performance tests as a null work and fails any non-empty
					// RequireWorks list that does not contain null.
					if (this.WorksMode == CriteriaMode.And)
					{
						if (RequireWorks.Count > 0)
						{
							if (!RequireWorks.Contains(track.Performance?.Work))
								return false;
						}
						if (ExcludeWorks.Count > 0)
						{
							if (ExcludeWorks.Contains(track.Performance?.Work))
								return false;
						}
					}
					else
					{
						if (RequireWorks.Count > 0)
						{
							if (!RequireWorks.Contains(track.Performance?.Work))
								return false;
						}
						if (ExcludeWorks.Count > 0)
						{
							if (ExcludeWorks.Contains(track.Performance?.Work))
								return false;
						}
					}

					// People match a credit of any type.
					if (this.PeopleMode == CriteriaMode.And)
					{
						if (RequirePeople.Count > 0 && !RequirePeople.All(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
						if (ExcludePeople.Count > 0 && ExcludePeople.Any(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequirePeople.Count > 0 && !RequirePeople.Any(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
						if (ExcludePeople.Count > 0 && ExcludePeople.Any(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
					}
				}
				else
				{
					// Same role rules as the classical branch, with conductors and ensembles
					// reachable only through the performer and people lists.
					if (this.ComposersMode == CriteriaMode.And)
					{
						if (RequireComposers.Count > 0 && !RequireComposers.All(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
						if (ExcludeComposers.Count > 0 && ExcludeComposers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequireComposers.Count > 0 && !RequireComposers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
						if (ExcludeComposers.Count > 0 && ExcludeComposers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
							return false;
					}

					if (this.PerformersMode == CriteriaMode.And)
					{
						if (RequirePerformers.Count > 0 && !RequirePerformers.All(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
						if (ExcludePerformers.Count > 0 && ExcludePerformers.Any(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequirePerformers.Count > 0 && !RequirePerformers.Any(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
						if (ExcludePerformers.Count > 0 && ExcludePerformers.Any(p => track.Credits.Any(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer || cred.Type == CreditType.Conductor || cred.Type == CreditType.Ensemble) && cred.Performer == p)))
							return false;
					}

					if (this.ProducersMode == CriteriaMode.And)
					{
						if (RequireProducers.Count > 0 && !RequireProducers.All(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
						if (ExcludeProducers.Count > 0 && ExcludeProducers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequireProducers.Count > 0 && !RequireProducers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
						if (ExcludeProducers.Count > 0 && ExcludeProducers.Any(p => track.Credits.Any(cred => cred.Type == CreditType.Producer && cred.Performer == p)))
							return false;
					}

					if (this.PeopleMode == CriteriaMode.And)
					{
						if (RequirePeople.Count > 0 && !RequirePeople.All(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
						if (ExcludePeople.Count > 0 && ExcludePeople.Any(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
					}
					else
					{
						if (RequirePeople.Count > 0 && !RequirePeople.Any(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
						if (ExcludePeople.Count > 0 && ExcludePeople.Any(p => track.Credits.Any(cred => cred.Performer == p)))
							return false;
					}
				}

				// A criteria object with nothing set accepts every track.
				return true;
			}
		}

		/// <summary>
		/// Facet data for the filter controls: flag counts and histograms ordered by count.
		/// </summary>
		public class FilterInfo
		{
			public int IsFavoriteCount { get; }
			public int IsNotFavoriteCount { get; }
			public int IsPickCount { get; }
			public int IsNotPickCount { get; }
			public int IsLiveCount { get; }
			public int IsNotLiveCount { get; }
			public ListDataSource<HistogramItem<PerformerLite>> People { get; } = new ListDataSource<HistogramItem<PerformerLite>>();
			public ListDataSource<HistogramItem<PerformerLite>> Composers { get; } = new ListDataSource<HistogramItem<PerformerLite>>();
			public ListDataSource<HistogramItem<PerformerLite>> Conductors { get; } = new ListDataSource<HistogramItem<PerformerLite>>();
			public ListDataSource<HistogramItem<PerformerLite>> Ensembles { get; } = new ListDataSource<HistogramItem<PerformerLite>>();
			public ListDataSource<HistogramItem<PerformerLite>> Performers { get; } = new ListDataSource<HistogramItem<PerformerLite>>();
			public ListDataSource<HistogramItem<PerformerLite>> Producers { get; } = new ListDataSource<HistogramItem<PerformerLite>>();
			public ListDataSource<HistogramItem<WorkLite>> Works { get; } = new ListDataSource<HistogramItem<WorkLite>>();
			public ListDataSource<HistogramItem<int>> Discs { get; } = new ListDataSource<HistogramItem<int>>();

			/// <summary>
			/// Runs topfilter plus, for each facet in Or mode that has selections, a copy with that
			/// facet's selections cleared. Disc selections are always cleared, whatever the mode.
			/// Each histogram is counted from the pass whose criteria match its crit variable. For
			/// example, with composer A selected in Or mode, the composer list still counts
			/// composer B's tracks, so B can be added to the selection.
			/// </summary>
			public FilterInfo(Album album, FilterCriteria topfilter, IEnumerable<Track> tracks)
			{
				var filters = new List<FilterCriteria>()
				{
					topfilter
				};

				var peoplecrit = topfilter;
				// Only Or mode gets a relaxed copy. In And mode the facet keeps counting
				// against the top filter, so its histogram reflects the current narrowed set.
				if (topfilter.RequirePeople.Count + topfilter.ExcludePeople.Count > 0 && topfilter.PeopleMode == CriteriaMode.Or)
				{
					filters.Add(peoplecrit = topfilter.CloneWith(f =>
					{
						f.RequirePeople.Clear();
						f.ExcludePeople.Clear();
					}));
				}
				var composercrit = topfilter;
				if (topfilter.RequireComposers.Count + topfilter.ExcludeComposers.Count > 0 && topfilter.ComposersMode == CriteriaMode.Or)
				{
					filters.Add(composercrit = topfilter.CloneWith(f =>
					{
						f.RequireComposers.Clear();
						f.ExcludeComposers.Clear();
					}));
				}
				var conductorcrit = topfilter;
				if (topfilter.RequireConductors.Count + topfilter.ExcludeConductors.Count > 0 && topfilter.ConductorsMode == CriteriaMode.Or)
				{
					filters.Add(conductorcrit = topfilter.CloneWith(f =>
					{
						f.RequireConductors.Clear();
						f.ExcludeConductors.Clear();
					}));
				}
				var ensemblecrit = topfilter;
				if (topfilter.RequireEnsembles.Count + topfilter.ExcludeEnsembles.Count > 0 && topfilter.EnsemblesMode == CriteriaMode.Or)
				{
					filters.Add(ensemblecrit = topfilter.CloneWith(f =>
					{
						f.RequireEnsembles.Clear();
						f.ExcludeEnsembles.Clear();
					}));
				}
				var performercrit = topfilter;
				if (topfilter.RequirePerformers.Count + topfilter.ExcludePerformers.Count > 0 && topfilter.PerformersMode == CriteriaMode.Or)
				{
					filters.Add(performercrit = topfilter.CloneWith(f =>
					{
						f.RequirePerformers.Clear();
						f.ExcludePerformers.Clear();
					}));
				}
				var producercrit = topfilter;
				if (topfilter.RequireProducers.Count + topfilter.ExcludeProducers.Count > 0 && topfilter.ProducersMode == CriteriaMode.Or)
				{
					filters.Add(producercrit = topfilter.CloneWith(f =>
					{
						f.RequireProducers.Clear();
						f.ExcludeProducers.Clear();
					}));
				}
				var workcrit = topfilter;
				if (topfilter.RequireWorks.Count + topfilter.ExcludeWorks.Count > 0 && topfilter.WorksMode == CriteriaMode.Or)
				{
					filters.Add(workcrit = topfilter.CloneWith(f =>
					{
						f.RequireWorks.Clear();
						f.ExcludeWorks.Clear();
					}));
				}
				var disccrit = topfilter;
				// The disc facet is relaxed whenever discs are required, with no mode check.
				if (topfilter.RequireDiscs.Count > 0)
				{
					filters.Add(disccrit = topfilter.CloneWith(f =>
				{
					f.RequireDiscs.Clear();
				}));
				}

				// The favorite, pick and live counts come only from the topfilter pass.
				IsFavoriteCount = 0;
				IsNotFavoriteCount = 0;

				IsPickCount = 0;
				IsNotPickCount = 0;

				IsLiveCount = 0;
				IsNotLiveCount = 0;

				var peopledic = new Dictionary<PerformerLite, int>();
				var performersdic = new Dictionary<PerformerLite, int>();
				var composersdic = new Dictionary<PerformerLite, int>();
				var conductorsdic = new Dictionary<PerformerLite, int>();
				var ensemblesdic = new Dictionary<PerformerLite, int>();
				var producersdic = new Dictionary<PerformerLite, int>();
				var worksdic = new Dictionary<WorkLite, int>();
				var discsdic = new Dictionary<int, int>();

				// The same "Classical" genre test as ComputeTrackInfo, taken directly from the
				// album.
				var isclassical = album.Genres.Contains("Classical");

				// A track can be accepted in several passes, but each facet reads from exactly one
				// pass. Facets that were not relaxed still hold the topfilter reference and are
				// fed by its pass, since the comparisons below are by reference.
				foreach (var filter in filters)
				{
					foreach (var track in tracks.Where(x => filter.Accepts(x)))
					{
						// Per-track sets make a performer credited twice on one track count once
						// for that track.
						var people = new HashSet<PerformerLite>();
						var performers = new HashSet<PerformerLite>();
						var composers = new HashSet<PerformerLite>();
						var conductors = new HashSet<PerformerLite>();
						var ensembles = new HashSet<PerformerLite>();
						var producers = new HashSet<PerformerLite>();

						if (filter == topfilter)
						{
							if (track.GetIsFavorite()) IsFavoriteCount++; else IsNotFavoriteCount++;
							if (track.IsPick) IsPickCount++; else IsNotPickCount++;
							// A live track for which
							// brooexposure_BROKERTrackLite.property_get_is_show reports true is
							// counted as not live.
							if (track.IsLive && !brooexposure_BROKERTrackLite.property_get_is_show(track)) IsLiveCount++; else IsNotLiveCount++;
						}

						// Works are counted only for classical albums that have a performed work.
						if (workcrit == filter)
						{
							if (isclassical && track.Performance?.Work!=null)
							{
								FilterInfo.Increment<WorkLite>(worksdic, track.Performance?.Work);
							}
						}

						// On non-classical albums, conductor and ensemble credits go into the
						// performer set, so the conductor and ensemble sets stay empty. Credit
						// types not listed here reach only the people set.
						foreach (var cred in track.Credits)
						{
							if (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer)
								performers.Add(cred.Performer);
							else if (cred.Type == CreditType.Conductor)
								(isclassical ? conductors : performers).Add(cred.Performer);
							else if (cred.Type == CreditType.Ensemble)
								(isclassical ? ensembles : performers).Add(cred.Performer);
							else if (cred.Type == CreditType.Composer)
								composers.Add(cred.Performer);
							else if (cred.Type == CreditType.Producer)
								producers.Add(cred.Performer);

							people.Add(cred.Performer);
						}



						if (performercrit == filter)
						{
							foreach (var p in performers)
								FilterInfo.Increment<PerformerLite>(performersdic, p);
						}
						if (conductorcrit == filter)
						{
							foreach (var p in conductors)
								FilterInfo.Increment<PerformerLite>(isclassical ? conductorsdic : performersdic, p);
						}
						if (ensemblecrit == filter)
						{
							foreach (var p in ensembles)
								FilterInfo.Increment<PerformerLite>(isclassical ? ensemblesdic : performersdic, p);
						}
						if (composercrit == filter)
						{
							foreach (var p in composers)
								FilterInfo.Increment<PerformerLite>(composersdic, p);
						}
						if (peoplecrit == filter)
						{
							foreach (var p in people)
								FilterInfo.Increment<PerformerLite>(peopledic, p);
						}
						if (producercrit == filter)
						{
							foreach (var p in producers)
								FilterInfo.Increment<PerformerLite>(producersdic, p);
						}
						if (disccrit == filter)
						{
							FilterInfo.Increment<int>(discsdic, track.MediaNumber);
						}
					}
				}

				// Each list is replaced as a whole and ordered by descending count, so the most
				// frequent entries come first.
				People.Replace(peopledic.Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value)).OrderByDescending(x => x.Count));

				Performers.Replace(performersdic.Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value)).OrderByDescending(x => x.Count));

				Composers.Replace(composersdic.Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value)).OrderByDescending(x => x.Count));

				Conductors.Replace(conductorsdic.Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value)).OrderByDescending(x => x.Count));

				Ensembles.Replace(ensemblesdic.Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value)).OrderByDescending(x => x.Count));

				Producers.Replace(producersdic.Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value)).OrderByDescending(x => x.Count));

				Works.Replace(worksdic.Select(x => new HistogramItem<WorkLite>(x.Key, x.Value)).OrderByDescending(x => x.Count));

				// The disc list is filled only when the accepted tracks span more than one disc.
				// The leading 0 entry matches the "0 means any disc" rule in Accepts. For example,
				// discs 1 and 2 with 10 and 8 tracks give (0,0), (1,10), (2,8), and a single disc
				// gives an empty list.
				Discs.Clear();
				if (discsdic.Count > 1)
				{
					Discs.Add(new HistogramItem<int>(0, 0));// ALL discs always is available
					foreach (var x in discsdic)
						Discs.Add(new HistogramItem<int>(x.Key, x.Value));
				}
			}

			/// <summary>
			/// Adds one to the item's count, starting from zero for an item not yet present.
			/// </summary>
			internal static void Increment<T>(Dictionary<T, int> d, T item)
			{
				d[item] = (d.TryGetValue(item, out var x) ? x : 0) + 1;
			}
		}


		/// <summary>
		/// Null until ComputeTrackInfo first runs with an album loaded.
		/// </summary>
		public TrackListing property_track_listing
		{
			get { return _tracklisting; }
		}
		#endregion

		#region credits

		/// <summary>
		/// Null with no album, no credits, or an album for which property_get_is_show reports true.
		/// </summary>
		public Credits property_credits
		{
			get { return _credits; }
		}

		public AlbumCreditsSummary property_credits_summary
		{
			get { return _creditsummary; }
		}

		#endregion

		public Album property_album
		{
			get { return _album; }
		}

		public bool property_deleted
		{
			get { return _deleted; }
		}

		public bool property_is_loaded
		{
			get { return _isloaded; }
		}

		/// <summary>
		/// Replaced only when an album is present, so without an album the previous value stays.
		/// </summary>
		public FilterInfo property_filter_info {get;private set;}

		/// <summary>
		/// This setter, like the other filter setters below, only stores the value and notifies the
		/// root. It does not rebuild the listing itself, and ComputeTrackInfo, through
		/// method_reload or an event, reads the new value.
		/// </summary>
		public string TextFilter
		{
			get { return _text_filter; }
			set
			{
				_text_filter = value;
				_root.NotifyChanged(this);
			}
		}

		public bool RequireIsFavorite
		{
			get { return _require_is_favorite; }
			set
			{
				_require_is_favorite = value;
				_root.NotifyChanged(this);
			}
		}
		public bool RequireIsLive
		{
			get { return _require_is_live; }
			set
			{
				_require_is_live = value;
				_root.NotifyChanged(this);
			}
		}
		public bool RequireIsPick
		{
			get { return _require_is_pick; }
			set
			{
				_require_is_pick= value;
				_root.NotifyChanged(this);
			}
		}

		/// <summary>
		/// ComputeTrackInfo reads ToRequireList and ToExcludeList from these, and Discs contributes
		/// only its require list.
		/// </summary>
		public Filterable<PerformerLite> People {get;}  = new Filterable<PerformerLite>(true);
		public Filterable<PerformerLite> Composers {get;}  = new Filterable<PerformerLite>(true);
		public Filterable<PerformerLite> Conductors {get;}  = new Filterable<PerformerLite>(true);
		public Filterable<PerformerLite> Ensembles {get;}  = new Filterable<PerformerLite>(true);
		public Filterable<PerformerLite> Performers {get;}  = new Filterable<PerformerLite>(true);
		public Filterable<PerformerLite> Producers {get;}  = new Filterable<PerformerLite>(true);
		public Filterable<WorkLite> Works {get;}  = new Filterable<WorkLite>(true);
		public Filterable<int> Discs {get;} = new Filterable<int>(false);

		/// <summary>
		/// Chooses And or Or matching for the people facet, both in Accepts and in FilterInfo's
		/// relaxed passes.
		/// </summary>
		public CriteriaMode PeopleMode
		{
			get { return _people_mode; }
			set
			{
				_people_mode = value;
				_root.NotifyChanged(this);
			}
		}

		public CriteriaMode ComposersMode
		{
			get { return _composers_mode; }
			set
			{
				_composers_mode = value;
				_root.NotifyChanged(this);
			}
		}

		public CriteriaMode ConductorsMode
		{
			get { return _conductors_mode; }
			set
			{
				_conductors_mode = value;
				_root.NotifyChanged(this);
			}
		}

		public CriteriaMode EnsemblesMode
		{
			get { return _ensembles_mode; }
			set
			{
				_ensembles_mode = value;
				_root.NotifyChanged(this);
			}
		}

		public CriteriaMode PerformersMode
		{
			get { return _performers_mode; }
			set
			{
				_performers_mode = value;
				_root.NotifyChanged(this);
			}
		}

		public CriteriaMode ProducersMode
		{
			get { return _producers_mode; }
			set
			{
				_producers_mode = value;
				_root.NotifyChanged(this);
			}
		}

		public CriteriaMode WorksMode
		{
			get { return _works_mode; }
			set
			{
				_works_mode = value;
				_root.NotifyChanged(this);
			}
		}

		#region Local data
		/// <summary>
		/// Raises change notifications and supplies the broker and the show-hidden event, and it is
		/// set once in the constructor.
		/// </summary>
		readonly RootBase _root;
		/// <summary>
		/// Owned by this instance: it is destroyed when replaced by a different object or on
		/// discard.
		/// </summary>
		Album _album;
		AlbumCreditsSummary _creditsummary;
		TrackListing _tracklisting;
		Credits _credits;
		bool _deleted;
		bool _isloaded;
		bool _showperformances;
		bool _basic;  //is this a basic album detail or an full one?
		/// <summary>
		/// Guards the lazy handler so it fires once per load, and method_load resets it.
		/// </summary>
		bool _lazyworkdone;
		Action _lazyhandler;
		Action<AlbumBase> _replacedcb;

		string _text_filter;
		bool _require_is_favorite, _require_is_live, _require_is_pick;
		CriteriaMode _people_mode,_composers_mode, _conductors_mode, _ensembles_mode, _performers_mode, _producers_mode, _works_mode;
		/// <summary>
		/// Starts empty, so the first album whose listing has any work makes the sequence differ
		/// and triggers a request.
		/// </summary>
		List<long> _cached_work_ids = new ();
		/// <summary>
		/// Starts empty rather than null, so the cached branch can run before any result arrives
		/// and sets the counts to zero.
		/// </summary>
		Dictionary<long, WorkCounts> _cached_work_counts = new ();
		#endregion

		#region reload
		/// <summary>
		/// Recomputes credits and track info from the current album and filter properties, the same
		/// work ev_changed does.
		/// </summary>
		public void method_reload()
		{
			ComputeAlbumInfo();
			ComputeTrackInfo();

		}

		#endregion

		#region Translation

		/// <summary>
		/// Finds the album's own performer object with the same PerformerId as pb, scanning track
		/// credits in order and returning the first hit. It returns null for a null pb or when
		/// there is no match, and it needs a loaded album because _album is read directly.
		/// </summary>
		public object method_translateperformer(PerformerBase pb)
		{
			if (pb == null)
				return null;

			foreach (var track in _album.Tracks)
			{
				foreach (var credit in track.Credits)
					if (credit.Performer.PerformerId == pb.PerformerId)
						return credit.Performer;
			}
			return null;
		}

		/// <summary>
		/// Returns the first track's work whose WorkId equals pw's, null for a null pw or no match.
		/// Tracks without a performance compare as null and are skipped.
		/// </summary>
		public object method_translatework(WorkBase pw)
		{
			if (pw == null)
				return null;

			foreach (var track in _album.Tracks)
			{
				if (track.Performance?.Work.WorkId == pw.WorkId)
					return track.Performance?.Work;
			}
			return null;
		}

		/// <summary>
		/// Counts all of the album's tracks whatever the filters, and 0 when no album is loaded.
		/// </summary>
		public int property_total_track_count
		{
			get
			{
				return _album?.Tracks.Count ?? 0;
			}
		}

		/// <summary>
		/// Builds the whole focused list just to count it.
		/// </summary>
		public int property_focused_track_count
		{
			get
			{
				return property_focused_tracks.Count;
			}
		}

		/// <summary>
		/// A new list on every access: the listing's lines other than Performance and Section,
		/// keeping only those with a track. It is empty before the first listing exists.
		/// </summary>
		public ListDataSource<TrackLite> property_focused_tracks
		{
			get
			{
				if (_tracklisting != null)
					return new (_tracklisting.property_tracklines.Where(x => x.LineType != "Performance" && x.LineType != "Section").Select(x => x.Track).Where(x => x != null));
				return new ();
			}
		}
		#endregion
	}
}
