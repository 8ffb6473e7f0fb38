/*
 * Keeps the filter and ordering choices for the tracks of one work and loads a matching grouped
 * track list from the library asynchronously. Load takes a spec from BuildSpec at call time and
 * passes it to the library. On success it adopts the returned broker browser: it moves the Changed
 * subscription to that browser, wraps it in a new WorkTracksBrowser, raises Changed and then runs
 * the caller's callback. The property setters only store a value and raise Changed, so a new
 * filter takes effect only when Load is called again. Once Discard has run, any result that
 * arrives later is discarded instead of adopted.
 */
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class FilterableWorkTracksBrowser : FilterableBrowser
{
	public Filterable<string> Genres { get; } = new(true);
	/// <summary>
	/// The genre require and exclude lists in the spec come from GenreObjects, not from Genres.
	/// </summary>
	public Filterable<GenreLite> GenreObjects { get; } = new(true);
	public Filterable<string> Qualities { get; } = new(true);
	public Filterable<string> Labels { get; } = new(true);
	public Filterable<string> Roles { get; } = new(true);
	public Filterable<MediaSource> Sources { get; } = new(true);
	public Filterable<PerformerLite> Composers { get; } = new(true);
	public Filterable<PerformerLite> Conductors { get; } = new(true);
	public Filterable<PerformerLite> Ensembles { get; } = new(true);
	public Filterable<PerformerLite> Performers { get; } = new(true);
	public Filterable<PerformerLite> Producers { get; } = new(true);

	private readonly WorkLite _work;
	/// <summary>
	/// Wrapper around the most recently adopted broker browser; each successful load discards it
	/// and creates a new one.
	/// </summary>
	private WorkTracksBrowser _browser;
	/// <summary>
	/// Set once by Discard and never cleared; the load callback checks it so that a late result is
	/// not kept.
	/// </summary>
	private bool _isdead;

	public FilterableWorkTracksBrowser(Library library, Profile profile, WorkLite work) : base(library, profile)
	{
		_work = work;
	}

	/// <summary>
	/// Passes change events from the adopted broker browser on to this model's Changed subscribers.
	/// </summary>
	private void ev_broker_changed(Broker.Api.WorkTracksBrowser a)
	{
		OnChanged();
	}

	/// <summary>
	/// Kept so that its handler can be detached before a new result replaces it, and so that
	/// FilterInfo can be read from it.
	/// </summary>
	private Broker.Api.WorkTracksBrowser _brokerbrowser;

	/// <summary>
	/// Each call sends its own spec; if several loads overlap, whichever successful callback runs
	/// last sets the browser that is kept.
	/// </summary>
	public void Load(System.Action cb_loaded)
	{
		LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.Loading;

		_library.BrowseWorkTracks(
			_profile,
			_work,
			BuildSpec(),
			cb_result: (result) =>
			{
				// On failure only the status changes; the previously loaded browser and its
				// subscription stay as they were.
				if (result.IsSuccess)
				{
					// Once the model is dead, the new broker result is discarded so that no
					// subscription or wrapper is created for it.
					if (_isdead)
					{
						result.Value.Discard();
						return;
					}

					LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.Loaded;

					// Detaching first means change events from the replaced broker browser no
					// longer raise this model's Changed.
					if (_brokerbrowser != null)
						_brokerbrowser.Changed -= ev_broker_changed;
					_brokerbrowser = result.Value;
					_brokerbrowser.Changed += ev_broker_changed;

					// Make the page
					if (_browser != null)
						_browser.Discard();

					// Wraps the same broker browser that was just subscribed, so Browser and
					// FilterInfo always come from one result.
					_browser = new WorkTracksBrowser(result.Value);

					// Changed is raised before cb_loaded, so by the time the callback runs,
					// listeners have already seen the new Browser.
					OnChanged();

					cb_loaded?.Invoke();
				}
				else
				{
					LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.ErrorUnknown;
				}
			}
		);
	}

	/// <summary>
	/// Null until a load succeeds.
	/// </summary>
	public TrackBrowserFilterInfo FilterInfo => _brokerbrowser?.FilterInfo;

	public WorkTracksBrowser Browser => _browser;

	/// <summary>
	/// Takes a snapshot of the current UI language, language preferences, ordering and filters;
	/// each Filterable property is split into separate require and exclude lists.
	/// </summary>
	Broker.Api.TrackBrowserSpec BuildSpec()
	{
		var spec = new Broker.Api.TrackBrowserSpec
		{
			UiLanguage = RootBase.Instance.Languages.CurrentLanguage?.Tag,
			LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
			Ordering = this.Ordering,
			OrderingIsAscending = this.OrderingIsAscending,
			IncludeHidden = this.IncludeHidden,
			Filter =
			{   
				TextFilter = this.TextFilter,
				RequireInLibrary = this.RequireInLibrary,
				ExcludeInLibrary = this.ExcludeInLibrary,
				RequireIsFavorite = this.RequireIsFavorite,
				RequireIsPlayed = this.RequireIsPlayed,
				RequireIsLive = this.RequireIsLive,
				RequireIsCompletePerformance = this.RequireIsCompletePerformance,
				GenresMode = this._genres_mode,
				RequireGenres = this.GenreObjects.ToRequireList(),
				ExcludeGenres = this.GenreObjects.ToExcludeList(),
				RequireQualities = this.Qualities.ToRequireList(),
				ExcludeQualities = this.Qualities.ToExcludeList(),
				RolesMode = this._roles_mode,
				RequireRoles = this.Roles.ToRequireList(),
				ExcludeRoles = this.Roles.ToExcludeList(),
				RequireSources = this.Sources.ToRequireList(),
				ExcludeSources = this.Sources.ToExcludeList(),
				LabelsMode = this._labels_mode,
				RequireLabels = this.Labels.ToRequireList(),
				ExcludeLabels = this.Labels.ToExcludeList(),
				ComposersMode = this._composers_mode,
				RequireComposers = this.Composers.ToRequireList(),
				ExcludeComposers = this.Composers.ToExcludeList(),
				ConductorsMode = this._conductors_mode,
				RequireConductors = this.Conductors.ToRequireList(),
				ExcludeConductors = this.Conductors.ToExcludeList(),
				EnsemblesMode = this._ensembles_mode,
				RequireEnsembles = this.Ensembles.ToRequireList(),
				ExcludeEnsembles = this.Ensembles.ToExcludeList(),
				PerformersMode = this._performers_mode,
				RequirePerformers = this.Performers.ToRequireList(),
				ExcludePerformers = this.Performers.ToExcludeList(),
				ProducersMode = this._producers_mode,
				RequireProducers = this.Producers.ToRequireList(),
				ExcludeProducers = this.Producers.ToExcludeList(),
			}
		};
		return spec;
	}

	/// <summary>
	/// Returns null when nothing has loaded yet or when Ordering is not one of the four handled
	/// values.
	/// </summary>
	public System.IDataSource GetSections(int offset)
	{
		if (_browser == null)
			return null;

		// For the three date orderings, the key of each group is the first four characters of its
		// first item's SortKey. For example, "19870315" gives "1987". A SortKey that is empty,
		// shorter than four characters or equal to "99999999" gives "". The second function cuts a
		// label to at most four characters.
		if (Ordering == "Date")
		{
			return Extensions.BuildSections(
				_browser.Groups,
				offset,
				x => x.Items[0].SortKey.Length >= 4 && x.Items[0].SortKey != "99999999" && x.Items[0].SortKey != "" ? x.Items[0].SortKey.Substring(0, 4) : "",
				longstring => longstring.Substring(0, System.Math.Min(4, longstring.Length))
			);
		}
		else if (Ordering == "ReleaseDate")
		{
			return Extensions.BuildSections(
				_browser.Groups,
				offset,
				x => x.Items[0].SortKey.Length >= 4 && x.Items[0].SortKey != "99999999" && x.Items[0].SortKey != "" ? x.Items[0].SortKey.Substring(0, 4) : "",
				longstring => longstring.Substring(0, System.Math.Min(4, longstring.Length))
			);
		}
		else if (Ordering == "OriginalReleaseDate")
		{
			return Extensions.BuildSections(
				_browser.Groups,
				offset,
				x => x.Items[0].SortKey.Length >= 4 && x.Items[0].SortKey != "99999999" && x.Items[0].SortKey != "" ? x.Items[0].SortKey.Substring(0, 4) : "",
				longstring => longstring.Substring(0, System.Math.Min(4, longstring.Length))
			);
		}
		else if (Ordering == "AlbumTitle")
		{
			// The key of each group is the first character of its first item's SortKey, and the
			// label function upper-cases it. For example, "b" gives "B".
			return Extensions.BuildSections(
				_browser.Groups,
				offset,
				x => x.Items[0].SortKey.FirstOrDefault().ToString(),
				longstring => longstring.ToUpper()
			);
		}
		else
			return null;
	}


	//
	// UI properties
	//

	public string Ordering
	{
		get { return _ordering; }
		// Like every setter below, this one raises Changed even when the value has not changed,
		// and none of them starts a reload.
		set { _ordering = value; OnChanged(); }
	}

	public bool OrderingIsAscending
	{
		get { return _ascending; }
		set { _ascending = value; OnChanged(); }
	}

	public bool IncludeHidden
	{
		get { return _includehidden; }
		set { _includehidden = value; OnChanged(); }
	}

	// Filters

	public string TextFilter
	{
		get { return _text_filter; }
		set { _text_filter = value; OnChanged(); }
	}

	public bool RequireInLibrary
	{
		get { return _require_in_library; }
		set { _require_in_library = value; OnChanged(); }
	}

	public bool ExcludeInLibrary
	{
		get { return _exclude_in_library; }
		set { _exclude_in_library = value; OnChanged(); }
	}

	public bool RequireIsFavorite
	{
		get { return _require_is_favorite; }
		set { _require_is_favorite = value; OnChanged(); }
	}

	public bool RequireIsPlayed
	{
		get { return _require_is_played; }
		set { _require_is_played = value; OnChanged(); }
	}

	public bool RequireIsLive
	{
		get { return _require_is_live; }
		set { _require_is_live = value; OnChanged(); }
	}

	public bool RequireIsCompletePerformance
	{
		get { return _require_is_complete_performance; }
		set { _require_is_complete_performance = value; OnChanged(); }
	}

	public CriteriaMode GenresMode
	{
		get { return _genres_mode; }
		set { _genres_mode = value; OnChanged(); }
	}

	public CriteriaMode PerformersMode
	{
		get { return _performers_mode; }
		set { _performers_mode = value; OnChanged(); }
	}

	public CriteriaMode ComposersMode
	{
		get { return _composers_mode; }
		set { _composers_mode = value; OnChanged(); }
	}

	public CriteriaMode ProducersMode
	{
		get { return _producers_mode; }
		set { _producers_mode = value; OnChanged(); }
	}

	public CriteriaMode ConductorsMode
	{
		get { return _conductors_mode; }
		set { _conductors_mode = value; OnChanged(); }
	}

	public CriteriaMode EnsemblesMode
	{
		get { return _ensembles_mode; }
		set { _ensembles_mode = value; OnChanged(); }
	}

	public CriteriaMode RolesMode
	{
		get { return _roles_mode; }
		set { _roles_mode = value; OnChanged(); }
	}

	public CriteriaMode LabelsMode
	{
		get { return _labels_mode; }
		set { _labels_mode = value; OnChanged(); }
	}

	public CriteriaMode PeriodsMode
	{
		get { return _periods_mode; }
		set { _periods_mode = value; OnChanged(); }
	}

	public CriteriaMode FormsMode
	{
		get { return _forms_mode; }
		set { _forms_mode = value; OnChanged(); }
	}

	public CriteriaMode InstrumentationsMode
	{
		get { return _instrumentations_mode; }
		set { _instrumentations_mode = value; OnChanged(); }
	}

	public CriteriaMode WorksMode
	{
		get { return _works_mode; }
		set { _works_mode = value; OnChanged(); }
	}
	#region Member Variables

	string _ordering;
	bool _ascending;
	bool _includehidden;

	string _text_filter;
	bool _require_in_library;
	bool _exclude_in_library;
	bool _require_is_favorite;
	bool _require_is_played;
	bool _require_is_live;
	bool _require_is_complete_performance;
	CriteriaMode _genres_mode;
	CriteriaMode _performers_mode;
	CriteriaMode _composers_mode;
	CriteriaMode _producers_mode;
	CriteriaMode _conductors_mode;
	CriteriaMode _ensembles_mode;
	CriteriaMode _roles_mode;
	CriteriaMode _labels_mode;
	CriteriaMode _periods_mode;
	CriteriaMode _forms_mode;
	CriteriaMode _instrumentations_mode;
	CriteriaMode _works_mode;
	#endregion

	//===============================================================
	// Internal stuff
	//===============================================================

	public event System.Action<FilterableWorkTracksBrowser> Changed;
	void OnChanged()
	{
		Changed?.Invoke(this);
	}

	/// <summary>
	/// Safe to call more than once, because the _isdead check returns early on every call after the
	/// first. The Changed handler is detached before the wrapper is discarded, so the broker
	/// browser no longer raises this model's Changed events.
	/// </summary>
	public void Discard()
	{
		if (_isdead)
			return;
		_isdead = true;

		if (_brokerbrowser != null)
			_brokerbrowser.Changed -= ev_broker_changed;

		if (_browser != null)
			_browser.Discard();

		// This runs only when a broker browser has been adopted and has FilterInfo. The reference
		// is not cleared afterwards, so FilterInfo still returns it after Discard.
		if (_brokerbrowser?.FilterInfo != null)
		{
			brooexposure_BROKERTrackBrowserFilterInfo.CleanUpAttachedProperties(_brokerbrowser.FilterInfo);
		}
	}
}
