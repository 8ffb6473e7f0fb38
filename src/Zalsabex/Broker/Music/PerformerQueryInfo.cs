/*
 * Builds the facet histograms shown beside a filtered performer list and keeps them current. The
 * constructor opens one live query with the full criteria; for each facet whose own filter is
 * active, it also opens a sibling query with just that filter cleared, so that facet is counted
 * over results its own filter has not narrowed. Facets with no active filter reuse the full query
 * object. When a live query changes, only the histograms whose facet field holds that same query
 * object are rebuilt, and then Changed is raised. The Get* methods instead run a one-shot query
 * for a text-filtered list and deliver it through a callback, and Dispose releases the live
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music;
using Api = Zalsabex.Broker.Api;

/// <summary>
/// Exposes thirteen histogram lists and a filtered count through the Api interface. Every live
/// query it creates is tracked in _queries, so each one can be recomputed and disposed.
/// </summary>
public class PerformerQueryInfo: SharedObject<PerformerQueryInfo, MediaThread>, Api.PerformerQueryInfo {
	private readonly Library	_library;
	private readonly Sooid		_profileid;
	
	private readonly Api.PerformerQueryCriteria		_criteria;
	
	// shr: all queries
	private readonly List<Api.Query<Api.PerformerLite>>	_queries = new List<Api.Query<Api.PerformerLite>>();
	
	// shr: individual aggregated states
	private readonly SharedList<Api.HistogramItem<int>> _yearsactive = new SharedList<Api.HistogramItem<int>>();
	/// <summary>
	/// Each SharedList is created once and only ever refilled through Replace, so the list
	/// instances handed out by the properties stay the same for the object's lifetime.
	/// </summary>
	private readonly SharedList<Api.HistogramItem<int>> _yearsalive = new SharedList<Api.HistogramItem<int>>();
	private readonly SharedList<Api.HistogramItem<int>> _albumcount = new SharedList<Api.HistogramItem<int>>();
	private readonly SharedList<Api.HistogramItem<Api.PerformerType>> _types = new SharedList<Api.HistogramItem<Api.PerformerType>>();
	private readonly SharedList<Api.HistogramItem<Api.Location>> _locations = new SharedList<Api.HistogramItem<Api.Location>>();
	private readonly SharedList<Api.HistogramItem<Api.GenreLite>> _toplevelgenres = new SharedList<Api.HistogramItem<Api.GenreLite>>();
	private readonly SharedList<Api.HistogramItem<Api.GenreLite>> _allgenres = new SharedList<Api.HistogramItem<Api.GenreLite>>();
	private readonly SharedList<Api.HistogramItem<string>> _periods = new SharedList<Api.HistogramItem<string>>();
	private readonly SharedList<Api.HistogramItem<Api.TagLite>> _composertags = new SharedList<Api.HistogramItem<Api.TagLite>>();
	private readonly SharedList<Api.HistogramItem<Api.TagLite>> _performertags = new SharedList<Api.HistogramItem<Api.TagLite>>();
	private readonly SharedList<Api.HistogramItem<string>> _firstbirthplaces = new SharedList<Api.HistogramItem<string>>();
	private readonly SharedList<Api.HistogramItem<string>> _firstdeathplaces = new SharedList<Api.HistogramItem<string>>();
	private readonly SharedList<Api.HistogramItem<string>> _firstcountries = new SharedList<Api.HistogramItem<string>>();
	
	// shr: basic query
	private Query<LibraryPerformer, Api.PerformerLite, MediaThread>	_client_query;
	// shr: specific queries to adjust properties
	private Api.Query<Api.PerformerLite>	_albumcount_query;
	/// <summary>
	/// Each facet query field either refers to the same object as _client_query or to a separate
	/// query built from criteria with that facet's filter removed. _Compute selects histograms by
	/// reference equality against these fields, so this sharing determines which histograms a
	/// change rebuilds.
	/// </summary>
	private Api.Query<Api.PerformerLite>	_yearsactive_query;
	private Api.Query<Api.PerformerLite>	_yearsalive_query;
	private Api.Query<Api.PerformerLite>	_locations_query;
	private Api.Query<Api.PerformerLite>	_types_query;
	private Api.Query<Api.PerformerLite>	_genres_query;
	private Api.Query<Api.PerformerLite>	_birthplaces_query;
	private Api.Query<Api.PerformerLite>	_deathplaces_query;
	private Api.Query<Api.PerformerLite>	_countries_query;
	private Api.Query<Api.PerformerLite>	_periods_query;
	private Api.Query<Api.PerformerLite>	_composertags_query;
	private Api.Query<Api.PerformerLite>	_performertags_query;

	/// <summary>
	/// All facet fields must be assigned before the compute loop, because _Compute tests the query
	/// it is given against every one of them. Example: if only RequireTypes is set, _queries holds
	/// two entries. _Compute(_types_query) fills Types, and _Compute(_client_query) fills the other
	/// twelve histograms in a single pass.
	/// </summary>
	public PerformerQueryInfo(Library library, Sooid profileid, Api.PerformerQueryCriteria criteria) {
		_library = library;
		_profileid = profileid;
		_criteria = criteria;

		// most queries are the same, so make a little dedupication
		_client_query = _Query(criteria);

		// Clone is used so that _criteria, which later facet methods still read, keeps its tag
		// filters.
		if(criteria.RequirePerformerTags.Count > 0 || criteria.ExcludePerformerTags.Count > 0) {
			var	c = criteria.Clone();
			c.RequirePerformerTags.Clear();
			c.ExcludePerformerTags.Clear();
			_performertags_query = _Query(c);
		} else {
			_performertags_query = _client_query;
		}

		if(criteria.RequireComposerTags.Count > 0 || criteria.ExcludeComposerTags.Count > 0) {
			var	c = criteria.Clone();
			c.RequireComposerTags.Clear();
			c.ExcludeComposerTags.Clear();
			_composertags_query = _Query(c);
		} else {
			_composertags_query = _client_query;
		}

		// Year and album-count filters are nullable bounds, so the facet is active if either bound
		// is set, and clearing it means nulling both.
		if(criteria.MinYearAlive is not null||criteria.MaxYearAlive is not null) {
			var	c = criteria.Clone();
			c.MinYearAlive = c.MaxYearAlive = null;
			_yearsalive_query = _Query(c);
		} else {
			_yearsalive_query = _client_query;
		}

		if(criteria.MinYearActive is not null||criteria.MaxYearActive is not null) {
			var	c = criteria.Clone();
			c.MinYearActive = c.MaxYearActive = null;
			_yearsactive_query = _Query(c);
		} else {
			_yearsactive_query = _client_query;
		}

		if(criteria.MinAlbumCount is not null||criteria.MaxAlbumCount is not null) {
			var	c = criteria.Clone();
			c.MinAlbumCount = c.MaxAlbumCount = null;
			_albumcount_query = _Query(c);
		} else {
			_albumcount_query = _client_query;
		}

		if(criteria.RequireLocations.Count > 0 || criteria.ExcludeLocations.Count > 0) {
			var	c = criteria.Clone();
			c.RequireLocations.Clear();
			c.ExcludeLocations.Clear();
			_locations_query = _Query(c);
		} else {
			_locations_query = _client_query;
		}

		if(criteria.RequireTypes.Count > 0 || criteria.ExcludeTypes.Count > 0) {
			var	c = criteria.Clone();
			c.RequireTypes.Clear();
			c.ExcludeTypes.Clear();
			_types_query = _Query(c);
		} else {
			_types_query = _client_query;
		}

		// For genres, countries, birth places, death places and periods, a separate query is only
		// opened in And mode. In Or mode the facet is counted over the fully filtered results, and
		// _Compute passes the selected values to HistogramHelper as priority items instead.
		if((criteria.RequireGenres.Count > 0 || criteria.ExcludeGenres.Count > 0) && criteria.GenresMode == Api.CriteriaMode.And) {
			var	c = criteria.Clone();
			c.RequireGenres.Clear();
			c.ExcludeGenres.Clear();
			_genres_query = _Query(c);
		} else {
			_genres_query = _client_query;
		}

		if((criteria.RequireCountries.Count > 0 || criteria.ExcludeCountries.Count > 0) && criteria.CountriesMode == Api.CriteriaMode.And) {
			var	c = criteria.Clone();
			c.RequireCountries.Clear();
			c.ExcludeCountries.Clear();
			_countries_query = _Query(c);
		} else {
			_countries_query = _client_query;
		}

		if((criteria.RequireBirthPlaces.Count > 0 || criteria.ExcludeBirthPlaces.Count > 0) && criteria.BirthPlacesMode == Api.CriteriaMode.And) {
			var	c = criteria.Clone();
			c.RequireBirthPlaces.Clear();
			c.ExcludeBirthPlaces.Clear();
			_birthplaces_query = _Query(c);
		} else {
			_birthplaces_query = _client_query;
		}

		if((criteria.RequireDeathPlaces.Count > 0 || criteria.ExcludeDeathPlaces.Count > 0) && criteria.DeathPlacesMode == Api.CriteriaMode.And) {
			var	c = criteria.Clone();
			c.RequireDeathPlaces.Clear();
			c.ExcludeDeathPlaces.Clear();
			_deathplaces_query = _Query(c);
		} else {
			_deathplaces_query = _client_query;
		}

		if((criteria.RequirePeriods.Count > 0 || criteria.ExcludePeriods.Count > 0) && criteria.PeriodsMode == Api.CriteriaMode.And) {
			var	c = criteria.Clone();
			c.RequirePeriods.Clear();
			c.ExcludePeriods.Clear();
			_periods_query = _Query(c);
		} else {
			_periods_query = _client_query;
		}

		WriteBarrier();
		// _queries holds each distinct query once, so a query shared by several facets is iterated
		// only once to fill all of them.
		foreach(var q in _queries)
			_Compute(q);
		OnChanged();
	}

	protected override PerformerQueryInfo Copy() {
		// MemberwiseClone is a shallow copy, so the copy shares the same lists, criteria and query
		// objects with this instance.
		return (PerformerQueryInfo)MemberwiseClone();
	}

	public Api.DataList<Api.HistogramItem<Api.GenreLite>> AllGenres => _allgenres;
	public Api.DataList<Api.HistogramItem<Api.GenreLite>> ToplevelGenres => _toplevelgenres;
	public Api.DataList<Api.HistogramItem<int>> YearsActive => _yearsactive;
	public Api.DataList<Api.HistogramItem<Api.PerformerType>> Types => _types;
	public Api.DataList<Api.HistogramItem<int>> YearsAlive => _yearsalive;
	public Api.DataList<Api.HistogramItem<int>> AlbumCount => _albumcount;
	public Api.DataList<Api.HistogramItem<Api.Location>> Locations => _locations;
	public Api.DataList<Api.HistogramItem<string>> Periods => _periods;
	public Api.DataList<Api.HistogramItem<Api.TagLite>> ComposerTags => _composertags;
	public Api.DataList<Api.HistogramItem<Api.TagLite>> PerformerTags => _performertags;
	public Api.DataList<Api.HistogramItem<string>> BirthPlaces => _firstbirthplaces;
	public Api.DataList<Api.HistogramItem<string>> DeathPlaces => _firstdeathplaces;
	public Api.DataList<Api.HistogramItem<string>> Countries => _firstcountries;
	/// <summary>
	/// Counts the query built from the complete criteria, not any of the per-facet queries.
	/// </summary>
	public int FilteredTotalCount => _client_query.Count;

	/// <summary>
	/// Ignores textfilter and always delivers an empty list through cb_result.
	/// </summary>
	public void	GetTags(string? textfilter, Base.ResultCallback<System.Collections.Generic.IList<Api.HistogramItem<string>>> cb_result) {
		Post(clientcx => {
			clientcx.Post(()=>cb_result(new([])));
		});
	}
	
	/// <summary>
	/// The query is rebuilt here rather than reusing _composertags_query. The list comes from
	/// _OneShotQuery and has no ongoing subscription. The original _criteria is passed through
	/// unchanged when no composer-tag filter is set, because it is not modified on that path.
	/// </summary>
	public void	GetComposerTags(string? textfilter, Base.ResultCallback<System.Collections.Generic.IList<Api.HistogramItem<Api.TagLite>>> cb_result) {
		Post(clientcx => {
			Api.PerformerQueryCriteria	perffs;
			if(_criteria.RequireComposerTags.Count > 0 || _criteria.ExcludeComposerTags.Count > 0) {
				perffs = _criteria.Clone();
				perffs.RequireComposerTags.Clear();
				perffs.ExcludeComposerTags.Clear();
			} else {
				perffs = _criteria;
			}

			var	perfs = _OneShotQuery(perffs);

			// IMPRTANT!!! the tags are different for the exclusive tag criteria, so we need to requery a subset to compute the correct histogram
			var	h = new HistogramHelper<Api.TagLite>(null);
			foreach(var p in perfs)
				foreach(var t in p.ComposerTags)
					h.Add(t);

			// A null keytextfilter means no text filter was requested, and every histogram entry
			// is kept. Entries are cast to LibraryTag for matching, so the tags must actually be
			// LibraryTag instances.
			var	keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
			var	result = h
					.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryTag)x.Value))
					.ToList();

			clientcx.Post(()=>cb_result(new(result)));
		});
	}

	/// <summary>
	/// Mirrors GetComposerTags but reads PerformerTags and clears the performer-tag filters.
	/// Results keep HistogramHelper's enumeration order, with no sort by count.
	/// </summary>
	public void	GetPerformerTags(string? textfilter, Base.ResultCallback<System.Collections.Generic.IList<Api.HistogramItem<Api.TagLite>>> cb_result) {
		Post(clientcx => {
			Api.PerformerQueryCriteria	perffs;
			if(_criteria.RequirePerformerTags.Count > 0 || _criteria.ExcludePerformerTags.Count > 0) {
				perffs = _criteria.Clone();
				perffs.RequirePerformerTags.Clear();
				perffs.ExcludePerformerTags.Clear();
			} else {
				perffs = _criteria;
			}

			var	perfs = _OneShotQuery(perffs);

			// IMPRTANT!!! the tags are different for the exclusive tag criteria, so we need to requery a subset to compute the correct histogram
			var	h = new HistogramHelper<Api.TagLite>(null);
			foreach(var p in perfs)
				foreach(var t in p.PerformerTags)
					h.Add(t);

			var	keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
			var	result = h
					.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryTag)x.Value))
					.ToList();

			clientcx.Post(()=>cb_result(new(result)));
		});
	}

	/// <summary>
	/// The choice depends only on BirthPlacesMode. In Or mode the full criteria is queried and the
	/// selected places become priority items. In any other mode both place lists are cleared and no
	/// priority items are given. Performers with no BirthPlace add nothing.
	/// </summary>
	public void	GetBirthPlaces(string? textfilter, Base.ResultCallback<System.Collections.Generic.IList<Api.HistogramItem<string>>> cb_result) {
		Post(clientcx => {
			Api.PerformerQueryCriteria	perffs;
			if(_criteria.BirthPlacesMode == Api.CriteriaMode.Or) {
				perffs = _criteria;
			} else {
				perffs = _criteria.Clone();
				perffs.RequireBirthPlaces.Clear();
				perffs.ExcludeBirthPlaces.Clear();
			}

			var	perfs = _OneShotQuery(perffs);

			// IMPRTANT!!! the britplaces are different for the exclusive %places criteria, so we need to requery a subset to compute the correct histogram
			var	h = new HistogramHelper<string>(_criteria.BirthPlacesMode == Api.CriteriaMode.Or ? _criteria.RequireBirthPlaces.Concat(_criteria.ExcludeBirthPlaces) : null);
			foreach(var p in perfs)
				if(p.BirthPlace is not null)
					h.Add(p.BirthPlace.Name);

			var	keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
			var	result = h
					.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, x.Value))
					.ToList();

			clientcx.Post(()=>cb_result(new(result)));
		});
	}

	/// <summary>
	/// Same flow as GetBirthPlaces, using DeathPlacesMode and the death-place lists.
	/// </summary>
	public void	GetDeathPlaces(string? textfilter, Base.ResultCallback<System.Collections.Generic.IList<Api.HistogramItem<string>>> cb_result) {
		Post(clientcx => {
			Api.PerformerQueryCriteria	perffs;
			if(_criteria.DeathPlacesMode == Api.CriteriaMode.Or) {
				perffs = _criteria;
			} else {
				perffs = _criteria.Clone();
				perffs.RequireDeathPlaces.Clear();
				perffs.ExcludeDeathPlaces.Clear();
			}

			var	perfs = _OneShotQuery(perffs);

			// IMPRTANT!!! the britplaces are different for the exclusive %places criteria, so we need to requery a subset to compute the correct histogram
			var	h = new HistogramHelper<string>(_criteria.DeathPlacesMode == Api.CriteriaMode.Or ? _criteria.RequireDeathPlaces.Concat(_criteria.ExcludeDeathPlaces) : null);
			foreach(var p in perfs)
				if(p.DeathPlace is not null)
					h.Add(p.DeathPlace.Name);

			var	keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
			var	result = h
					.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, x.Value))
					.ToList();

			clientcx.Post(()=>cb_result(new(result)));
		});
	}

	/// <summary>
	/// Same flow as GetBirthPlaces, using CountriesMode and the country lists. The matching results
	/// are also sorted by descending count before delivery.
	/// </summary>
	public void	GetCountries(string? textfilter, Base.ResultCallback<System.Collections.Generic.IList<Api.HistogramItem<string>>> cb_result) {
		Post(clientcx => {
			Api.PerformerQueryCriteria	perffs;
			if(_criteria.CountriesMode == Api.CriteriaMode.Or) {
				perffs = _criteria;
			} else {
				perffs = _criteria.Clone();
				perffs.RequireCountries.Clear();
				perffs.ExcludeCountries.Clear();
			}

			var	perfs = _OneShotQuery(perffs);

			// IMPRTANT!!! the britplaces are different for the exclusive %places criteria, so we need to requery a subset to compute the correct histogram
			var	h = new HistogramHelper<string>(_criteria.CountriesMode == Api.CriteriaMode.Or ? _criteria.RequireCountries.Concat(_criteria.ExcludeCountries) : null);
			foreach(var p in perfs)
				if(p.Country is not null)
					h.Add(p.Country.Name);

			var	keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
			var	result = h
					.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, x.Value))
					.OrderByDescending(x=>x.Count)
					.ToList();

			clientcx.Post(()=>cb_result(new(result)));
		});
	}

	/// <summary>
	/// In And mode both the genre name lists and the genre object lists are cleared. In Or mode the
	/// selected genre names are resolved through _library.GetGenre to serve as priority items.
	/// </summary>
	public void	GetGenres(string? textfilter, Base.ResultCallback<System.Collections.Generic.IList<Api.HistogramItem<Api.GenreLite>>> cb_result) {
		Post(clientcx => {
			Api.PerformerQueryCriteria	perffs;
			if(_criteria.GenresMode == Api.CriteriaMode.Or) {
				perffs = _criteria;
			} else {
				perffs = _criteria.Clone();
				perffs.RequireGenres.Clear();
				perffs.ExcludeGenres.Clear();
				perffs.RequireGenreObjects.Clear();
				perffs.ExcludeGenreObjects.Clear();
			}

			var	perfs = _OneShotQuery(perffs);

			// IMPRTANT!!! the genres are different for the exclusive genres criteria, so we need to requery a subset to compute the correct histogram
			var	h = new HistogramHelper<Api.GenreLite>(_criteria.GenresMode == Api.CriteriaMode.Or ? _criteria.RequireGenres.Concat(_criteria.ExcludeGenres).Select(x=>_library.GetGenre(x)) : null);
			// WithAncestry counts each genre together with its ancestors. A performer tagged with
			// one subgenre therefore also adds one to each parent genre.
			foreach(var p in perfs)
				foreach(var g in p.Genres.WithAncestry())
					h.Add(g);

			var	keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
			var	result = h
					.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, x.Value.Name))
					.OrderByDescending(x=>x.Count)
					.ToList();

			clientcx.Post(()=>cb_result(new(result)));
		});
	}

	
	/// <summary>
	/// Disposal is queued through Post like the other work. Clearing _queries afterwards leaves
	/// nothing for a later pass to iterate.
	/// </summary>
	public void Dispose() {
		Post(clientcx => {
			foreach(var q in _queries)
				q.Dispose();
			_queries.Clear();
		});
	}


	// implementation


	// clientside only.  do not call this if _library.IsSyncInProgress
	private List<LibraryPerformer>	_OneShotQuery(Api.PerformerQueryCriteria criteria) {
		// Runs the criteria once and returns a plain list. Nothing is registered or tracked, so
		// the caller has nothing to dispose.
		var q = new LibraryPerformerFocusQuery(_library, _profileid, criteria);
		return q.Perform();
	}

	// clientside only.  do not call this if _library.IsSyncInProgress
	private Query<LibraryPerformer, Api.PerformerLite, MediaThread>	_Query(Api.PerformerQueryCriteria criteria) {
		// The new query is registered with the library's QueryManager and tracked in _queries
		// before it is returned. Its Changed handler captures c, so each query recomputes only its
		// own facets.
		var q = new LibraryPerformerFocusQuery(_library, _profileid, criteria);
		var c = new Query<LibraryPerformer, Api.PerformerLite, MediaThread>(q, SharedState<MediaThread>.CurrentOwnerToken);
		_library.QueryManager.Manage(c);
		_queries.Add(c);
		((Api.Query<Api.PerformerLite>)c).Changed += a => {
			WriteBarrier();
			_Compute(c);
			OnChanged();
		};
		return c;
	}

	/// <summary>
	/// Creates the helper only while the local is still null. A local left null tells _Compute at
	/// the end that its histogram belongs to a different query and must not be replaced.
	/// </summary>
	private HistogramHelper<TItem>	_Ensure<TItem>(ref HistogramHelper<TItem>? x, IEnumerable<TItem>? priorityitems = null) where TItem: notnull
		=> x ??= new HistogramHelper<TItem>(priorityitems);

	// client only
	private void	_Compute(Api.Query<Api.PerformerLite> query) {
		WriteBarrier();
		// The null! locals stay null unless this query owns the facet. Later Add calls are each
		// guarded by the same ownership test, so they never reach a null helper.
		HistogramHelper<int> yearsactive = null!;
		if(_yearsactive_query == query) _Ensure(ref yearsactive);
		HistogramHelper<int> yearsalive = null!;
		if(_yearsalive_query == query) _Ensure(ref yearsalive);
		HistogramHelper<int> albumcount = null!;
		if(_albumcount_query == query) _Ensure(ref albumcount);
		HistogramHelper<Api.PerformerType> types = null!;
		if(_types_query == query) _Ensure(ref types);
		HistogramHelper<Api.Location> locations = null!;
		if(_locations_query == query) _Ensure(ref locations);
		HistogramHelper<Api.GenreLite> toplevelgenres = null!;
		HistogramHelper<Api.GenreLite> allgenres = null!;
		if(_genres_query == query) {
			_Ensure(ref toplevelgenres, _GenPrioItems());
			_Ensure(ref allgenres, _GenPrioItems());
		}
		HistogramHelper<string> periods = null!;
		// The periods helper is seeded with both required and excluded periods only in Or mode,
		// mirroring the place facets below.
		if(_periods_query == query) _Ensure(ref periods, _criteria.PeriodsMode == Api.CriteriaMode.Or ? _criteria.RequirePeriods.Concat(_criteria.ExcludePeriods) : null);
		HistogramHelper<string> firstbirthplaces = null!;
		if(_birthplaces_query == query) _Ensure(ref firstbirthplaces, _criteria.BirthPlacesMode == Api.CriteriaMode.Or ? _criteria.RequireBirthPlaces.Concat(_criteria.ExcludeBirthPlaces) : null);
		HistogramHelper<string> firstdeathplaces = null!;
		if(_deathplaces_query == query) _Ensure(ref firstdeathplaces, _criteria.DeathPlacesMode == Api.CriteriaMode.Or ? _criteria.RequireDeathPlaces.Concat(_criteria.ExcludeDeathPlaces) : null);
		HistogramHelper<string> firstcountries = null!;
		if(_countries_query == query) _Ensure(ref firstcountries, _criteria.CountriesMode == Api.CriteriaMode.Or ? _criteria.RequireCountries.Concat(_criteria.ExcludeCountries) : null);
		HistogramHelper<Api.TagLite> composertags = null!;
		if(_composertags_query == query) _Ensure(ref composertags);
		HistogramHelper<Api.TagLite> performertags = null!;
		if(_performertags_query == query) _Ensure(ref performertags);
		// Maps each library location id to its Api.Location so track storage backends can be
		// resolved. Location ids must be unique here, because ToDictionary throws on a duplicate
		// key.
		var	libloc = _library.State.Locations.Locations.ToDictionary(x=>x.LocationId, x=>(Api.Location)x);
		foreach(LibraryPerformer p in query) {
			// Year ranges are inclusive at both ends. Example: StartYear 1960 and EndYear 1965 add
			// six entries, one for each year, so a performer counts toward every year in its span.
			if(query == _yearsactive_query && p.YearsActive.HasValue)
				for(int y = p.YearsActive.StartYear; y <= p.YearsActive.EndYear; y ++)
					yearsactive.Add(y);
			if(query == _yearsalive_query && p.YearsAlive.HasValue)
				for(int y = p.YearsAlive.StartYear; y <= p.YearsAlive.EndYear; y ++)
					yearsalive.Add(y);
			if(_birthplaces_query == query && p.BirthPlace is not null)
				firstbirthplaces!.Add(p.BirthPlace.Name);
			if(_deathplaces_query == query && p.DeathPlace is not null)
				firstdeathplaces!.Add(p.DeathPlace.Name);
			if(_countries_query == query && p.Country is not null)
				firstcountries!.Add(p.Country.Name);
			
			if(_composertags_query == query)
				foreach(var tag in p.ComposerTags)
					composertags!.Add(tag);
			if(_performertags_query == query)
				foreach(var tag in p.PerformerTags)
					performertags!.Add(tag);

			if(query == _albumcount_query)
				albumcount!.Add(_criteria.IncludeHidden ? p.MainPerformerAlbumCountIncludingHidden : p.MainPerformerAlbumCount);

			if(query == _types_query)
				types!.Add(p.Type);

			if(query == _periods_query)
				foreach(var period in p.Periods)
					periods!.Add(period.Name);

			if(_locations_query == query) {
				// The HashSet counts each location at most once per performer. Example: twelve
				// tracks on one backend and three on another add one to each location, not twelve
				// and three. Tracks whose backend id is missing from libloc are skipped.
				var	perflocs = new HashSet<Api.Location>();
				// When the criteria require composers, composed tracks are used instead of all
				// tracks.
				foreach(var t in (_criteria.RequireIsComposer ? p.ComposedTracks : p.Tracks))
					if(libloc.TryGetValue(t.StorageBackendId, out var l))
						perflocs.Add(l);
				foreach(var l in perflocs)
					locations!.Add(l);
			}

			if(_genres_query == query) {
				// Top-level genres and genres with ancestry are both counted from the same pass,
				// feeding two separate histograms.
				foreach(var gp in p.GetToplevelGenres())
					toplevelgenres!.Add(gp);
				foreach(var g in p.Genres.WithAncestry())
					allgenres!.Add(g);
			}
		}
		// Only histograms built in this call are replaced, and the rest keep their previous
		// contents. Year histograms keep HistogramHelper's order. Most others are sorted by
		// descending count, with ties broken by value or name.
		if(yearsactive is not null) _yearsactive.Replace(yearsactive);
		if(yearsalive is not null) _yearsalive.Replace(yearsalive);
		if(albumcount is not null) _albumcount.Replace(albumcount.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value));
		if(locations is not null) _locations.Replace(locations.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name));
		if(toplevelgenres is not null) _toplevelgenres.Replace(toplevelgenres.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name));
		if(allgenres is not null) _allgenres.Replace(allgenres.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name));
		// PerformerType.Unknown is dropped so performers without a type do not show up as a
		// selectable value.
		if(types is not null) _types.Replace(types.Where(x=>x.Value != Api.PerformerType.Unknown).OrderByDescending(x=>x.Count).ThenBy(x=>x.Value));
		if(periods is not null) _periods.Replace(periods.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value));
		// Zero-count entries are dropped after sorting, and only the first 20 remain. Example:
		// with 35 birth places seen, the 15 least frequent are omitted.
		if(firstbirthplaces is not null) _firstbirthplaces.Replace(firstbirthplaces.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value).Where(x=>x.Count!=0).Take(20));
		if(firstdeathplaces is not null) _firstdeathplaces.Replace(firstdeathplaces.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value).Where(x=>x.Count!=0).Take(20));
		if(firstcountries is not null) _firstcountries.Replace(firstcountries.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value).Where(x=>x.Count!=0).Take(20));
		// Tag histograms drop zero counts but, unlike the place facets, are not capped at 20.
		if(composertags is not null) _composertags.Replace(composertags.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name).Where(x=>x.Count!=0));
		if(performertags is not null) _performertags.Replace(performertags.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name).Where(x=>x.Count!=0));

		OnChanged();
	}

	/// <summary>
	/// Used only for the genre facets. In Or mode it resolves every selected genre, whether given
	/// as an object name or as a plain name, through _library.GetGenres. In And mode it returns
	/// null, so no priority items are used.
	/// </summary>
	private IEnumerable<LibraryGenre>?	_GenPrioItems()
		=> _criteria.GenresMode == Api.CriteriaMode.Or ? _library.GetGenres(_criteria.RequireGenreObjects.Concat(_criteria.ExcludeGenreObjects).Select(x=>x.Name).Concat(_criteria.RequireGenres).Concat(_criteria.ExcludeGenres)) : null;

	// events
	public event Action<Api.PerformerQueryInfo>	Changed { add => AddHandler(ChangedEvent, value); remove => RemoveHandler(ChangedEvent, value); }
	/// <summary>
	/// Raises Changed with this instance viewed as the Api interface. _Compute calls it after each
	/// rebuild, and both the constructor and each query's Changed handler call it again afterwards.
	/// </summary>
	internal void	OnChanged()	=> FireEvent(ChangedEvent, h => h((Api.PerformerQueryInfo)this));
	private static readonly Event<Action<Api.PerformerQueryInfo>>	ChangedEvent = new();
}
