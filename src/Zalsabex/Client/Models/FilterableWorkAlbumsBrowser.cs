/*
 * Holds the sort and filter choices for browsing the albums that contain one work, turns them into
 * an AlbumBrowserSpec and asks the library for a matching broker browser. Setters record a choice
 * and raise Changed but fetch nothing. Load snapshots the choices through BuildSpec together with
 * the current UI language and language preferences. A successful Load installs the new broker
 * browser and a client WorkAlbumsBrowser that wraps it, and forwards the broker's Changed events.
 * Discard ends the object's life, drops late results and event forwarding, and passes the loaded
 * filter info to a cleanup call.
 */
using System;
using Base;
using QuameRio;
using Zalsabex.Client;
using Zalsabex.Client.Models;

namespace Zalsabex.Client.Models {
	public class FilterableWorkAlbumsBrowser : FilterableBrowser
	{
		public Filterable<string>                             Genres { get; } = new Filterable<string>(true);
		/// <summary>
		/// BuildSpec sends GenreObjects, not Genres, as the genre require and exclude lists.
		/// </summary>
		public Filterable<Zalsabex.Broker.Api.GenreLite>          GenreObjects { get; } = new Filterable<Zalsabex.Broker.Api.GenreLite>(true);
		public Filterable<string>                             Qualities { get; } = new Filterable<string>(true);
		public Filterable<string>                             Labels { get; } = new Filterable<string>(true);
		public Filterable<string>                             Roles { get; } = new Filterable<string>(true);
		/// <summary>
		/// Qualities and Sources have require and exclude lists but, unlike the other criteria, no
		/// mode field.
		/// </summary>
		public Filterable<Zalsabex.Broker.Api.MediaSource>        Sources { get; } = new Filterable<Zalsabex.Broker.Api.MediaSource>(true);
		public Filterable<Zalsabex.Broker.Api.PerformerLite>      Composers { get; } = new Filterable<Zalsabex.Broker.Api.PerformerLite>(true);
		public Filterable<Zalsabex.Broker.Api.PerformerLite>      Conductors { get; } = new Filterable<Zalsabex.Broker.Api.PerformerLite>(true);
		public Filterable<Zalsabex.Broker.Api.PerformerLite>      Ensembles { get; } = new Filterable<Zalsabex.Broker.Api.PerformerLite>(true);
		public Filterable<Zalsabex.Broker.Api.PerformerLite>      Performers { get; } = new Filterable<Zalsabex.Broker.Api.PerformerLite>(true);
		public Filterable<Zalsabex.Broker.Api.PerformerLite>      Producers { get; } = new Filterable<Zalsabex.Broker.Api.PerformerLite>(true);
		
		public  event System.Action<FilterableWorkAlbumsBrowser>   Changed;
		
		private readonly Zalsabex.Broker.Api.WorkLite             _work;
		private          Zalsabex.Client.Models.WorkAlbumsBrowser _browser;
		private          Zalsabex.Broker.Api.WorkAlbumsBrowser    _brokerbrowser;
		/// <summary>
		/// Set once by Discard and never cleared; the Load callback checks it so results that
		/// arrive late are rejected.
		/// </summary>
		private          bool                                 _isdead = false;
		private          string                               _ordering;
		private          bool                                 _ascending;
		private          bool                                 _includehidden;
		private          string                               _text_filter;
		private          bool                                 _require_in_library;
		private          bool                                 _exclude_in_library;
		private          bool                                 _require_is_favorite;
		private          bool                                 _require_is_played;
		private          bool                                 _require_is_live;
		/// <summary>
		/// Each criterion that has a mode gets one here, sent next to its lists in BuildSpec. Each
		/// starts at the enum's default value until a setter changes it.
		/// </summary>
		private          Zalsabex.Broker.Api.CriteriaMode         _genres_mode;
		private          Zalsabex.Broker.Api.CriteriaMode         _performers_mode;
		private          Zalsabex.Broker.Api.CriteriaMode         _composers_mode;
		private          Zalsabex.Broker.Api.CriteriaMode         _producers_mode;
		private          Zalsabex.Broker.Api.CriteriaMode         _conductors_mode;
		private          Zalsabex.Broker.Api.CriteriaMode         _ensembles_mode;
		private          Zalsabex.Broker.Api.CriteriaMode         _labels_mode;
		private          Zalsabex.Broker.Api.CriteriaMode         _roles_mode;

		public FilterableWorkAlbumsBrowser(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.WorkLite work) : base(library, profile)
		{
			_work = work;
		}

		/// <summary>
		/// Marks the state as loading and sends an asynchronous request, whose callback may run
		/// after Discard. cb_loaded may be null and runs only on success.
		/// </summary>
		public void Load(System.Action cb_loaded)
		{
			LoadState.LoadStatusEnum = Zalsabex.Client.LoadState.StatusEnum.Loading;
			_library.BrowseWorkAlbums(_profile, _work, BuildSpec(), 
				result =>
				{
					if (result.IsSuccess)
					{
						// A result that arrives after Discard is discarded at once instead of
						// being installed.
						if (_isdead)
						{
							result.Value.Discard();
							return;
						}
						
						LoadState.LoadStatusEnum = Zalsabex.Client.LoadState.StatusEnum.Loaded;

						// The old broker browser must be unhooked before it is replaced, or its
						// events would still raise Changed here after a reload.
						if (_brokerbrowser != null)
						{
							_brokerbrowser.Changed -= ev_broker_changed;
						}
						_brokerbrowser = result.Value;
						_brokerbrowser.Changed += ev_broker_changed;

						// The previous client wrapper is discarded before a new one wraps the
						// fresh result.
						if (_browser != null)
						{
							_browser.Discard();
						}
						_browser = new Zalsabex.Client.Models.WorkAlbumsBrowser(result.Value);

						// Raised before cb_loaded, so listeners already see the new Browser and
						// FilterInfo.
						OnChanged();

						if (cb_loaded != null) cb_loaded();
					}
					else
					{
						// On failure only the status changes. The previously loaded browsers stay,
						// and cb_loaded is not called.
						LoadState.LoadStatusEnum = Zalsabex.Client.LoadState.StatusEnum.ErrorUnknown;
					}
				});
		}

		/// <summary>
		/// Null until the first successful Load.
		/// </summary>
		public Zalsabex.Broker.Api.AlbumBrowserFilterInfo FilterInfo { get { return _brokerbrowser?.FilterInfo; } }
		public Zalsabex.Client.Models.WorkAlbumsBrowser Browser { get {return _browser; } }

		private Zalsabex.Broker.Api.AlbumBrowserSpec BuildSpec()
		{
			// UiLanguage is null when no current language is set. Both language values are read
			// only when Load runs, so a language change reaches the browser on the next Load.
			// Filter = { ... } sets members on the spec's existing Filter object rather than
			// creating one.
			return new Zalsabex.Broker.Api.AlbumBrowserSpec
			{
				UiLanguage               = RootBase.Instance.Languages.CurrentLanguage?.Tag,
				LanguagePreferences      = RootBase.Instance.Localization.LanguagePreferences,
				Ordering                 = this.Ordering,
				OrderingIsAscending      = this.OrderingIsAscending,
				IncludeHidden            = this.IncludeHidden,
				Filter                   = 
					{
						TextFilter                  = this.TextFilter,
						RequireInLibrary            = this.RequireInLibrary,
						ExcludeInLibrary            = this.ExcludeInLibrary,
						RequireIsFavorite           = this.RequireIsFavorite,
						RequireIsPlayed             = this.RequireIsPlayed,
						RequireIsLive               = this.RequireIsLive,
						GenresMode                  = _genres_mode,
						RequireGenres               = this.GenreObjects.ToRequireList(),
						ExcludeGenres               = this.GenreObjects.ToExcludeList(),
						RequireQualities            = this.Qualities.ToRequireList(),
						ExcludeQualities            = this.Qualities.ToExcludeList(),
						RolesMode                   = _roles_mode,
						RequireRoles                = this.Roles.ToRequireList(),
						ExcludeRoles                = this.Roles.ToExcludeList(),
						RequireSources              = this.Sources.ToRequireList(),
						ExcludeSources              = this.Sources.ToExcludeList(),
						LabelsMode                  = _labels_mode,
						RequireLabels               = this.Labels.ToRequireList(),
						ExcludeLabels               = this.Labels.ToExcludeList(),
						ComposersMode               = _composers_mode,
						RequireComposers            = this.Composers.ToRequireList(),
						ExcludeComposers            = this.Composers.ToExcludeList(),
						ConductorsMode              = _conductors_mode,
						RequireConductors           = this.Conductors.ToRequireList(),
						ExcludeConductors           = this.Conductors.ToExcludeList(),
						EnsemblesMode               = _ensembles_mode,
						RequireEnsembles            = this.Ensembles.ToRequireList(),
						ExcludeEnsembles            = this.Ensembles.ToExcludeList(),
						PerformersMode              = _performers_mode,
						RequirePerformers           = this.Performers.ToRequireList(),
						ExcludePerformers           = this.Performers.ToExcludeList(),
						ProducersMode               = _producers_mode,
						RequireProducers            = this.Producers.ToRequireList(),
						ExcludeProducers            = this.Producers.ToExcludeList(),
					}
			};
		}


		/// <summary>
		/// Setting this raises Changed but does not reload; it takes effect in the spec on the next
		/// Load.
		/// </summary>
		public string Ordering {
			get { return _ordering; }
			set { _ordering = value; OnChanged(); }
		}

		public bool OrderingIsAscending {
			get { return _ascending; }
			set { _ascending = value; OnChanged(); }
		}

		/// <summary>
		/// Sent as a top-level spec flag, outside Filter.
		/// </summary>
		public bool IncludeHidden {
			get { return _includehidden; }
			set { _includehidden = value; OnChanged(); }
		}

		public string TextFilter {
			get { return _text_filter; }
			set { _text_filter = value; OnChanged(); }
		}

		public bool RequireInLibrary {
			get { return _require_in_library; }
			set { _require_in_library = value; OnChanged(); }
		}

		public bool ExcludeInLibrary {
			get { return _exclude_in_library; }
			set { _exclude_in_library = value; OnChanged(); }
		}

		public bool RequireIsFavorite {
			get { return _require_is_favorite; }
			set { _require_is_favorite = value; OnChanged(); }
		}

		public bool RequireIsPlayed {
			get { return _require_is_played; }
			set { _require_is_played = value; OnChanged(); }
		}

		public bool RequireIsLive {
			get { return _require_is_live; }
			set { _require_is_live = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode GenresMode {
			get { return _genres_mode; }
			set { _genres_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode PerformersMode {
			get { return _performers_mode; }
			set { _performers_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode ComposersMode {
			get { return _composers_mode; }
			set { _composers_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode ProducersMode {
			get { return _producers_mode; }
			set { _producers_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode ConductorsMode {
			get { return _conductors_mode; }
			set { _conductors_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode EnsemblesMode {
			get { return _ensembles_mode; }
			set { _ensembles_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode LabelsMode {
			get { return _labels_mode; }
			set { _labels_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode RolesMode {
			get { return _roles_mode; }
			set { _roles_mode = value; OnChanged(); }
		}
		

		private void OnChanged()
		{
			Changed?.Invoke(this);
		}

		/// <summary>
		/// Forwards broker changes as this object's Changed and ignores the argument.
		/// </summary>
		private void ev_broker_changed(Zalsabex.Broker.Api.WorkAlbumsBrowser a)
		{
			OnChanged();
		}
		/// <summary>
		/// Calling it more than once is harmless. After the first call a pending Load result is
		/// discarded instead of installed.
		/// </summary>
		public void Discard()
		{
			if (_isdead) return;
			_isdead = true;
			
			if (_brokerbrowser != null)
			{
				_brokerbrowser.Changed -= ev_broker_changed;
			}

			if (_browser != null)
			{
				_browser.Discard();
			}

			// Runs after the unhook and the wrapper discard. Discard keeps _brokerbrowser set, so
			// its FilterInfo is still reachable here. This step is skipped when nothing was loaded
			// or the loaded browser has no filter info.
			if (_brokerbrowser?.FilterInfo != null)
			{
				brooexposure_BROKERAlbumBrowserFilterInfo.CleanUpAttachedProperties(_brokerbrowser.FilterInfo);
			}
		}
	}
}
