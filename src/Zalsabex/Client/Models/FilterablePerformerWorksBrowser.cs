/*
 * Holds the sort and filter choices for browsing one performer's works, turns them into a
 * WorkBrowserSpec and asks the library for a matching broker browser. Setters only record a choice
 * and raise Changed. Nothing is fetched until Load is called, and Load snapshots the current
 * choices through BuildSpec. A successful Load installs the new broker browser and a client
 * PerformerWorksBrowser that wraps it, routes the broker's Changed event to this object's Changed,
 * then calls back. GetSections groups the loaded items for display according to Ordering, and
 * Discard ends the object's life so that late results and broker events are dropped.
 */
using System;
using System.Linq;
using Base;
using QuameRio;
using Zalsabex.Client;
using Zalsabex.Client.Models;

namespace Zalsabex.Client.Models {
	public class FilterablePerformerWorksBrowser : FilterableBrowser
	{
		/// <summary>
		/// Each of these criteria feeds a require list and an exclude list into the spec, while its
		/// match mode is kept separately in the matching *_mode field.
		/// </summary>
		public Filterable<string>                                      Periods { get; } = new Filterable<string>(true);
		public Filterable<string>                                      Forms { get; } = new Filterable<string>(true);
		public Filterable<string>                                      Instrumentations { get; } = new Filterable<string>(true);
		
		/// <summary>
		/// Raised both when a local choice is set and when the loaded broker browser reports a
		/// change, so the event alone does not tell listeners which of the two happened.
		/// </summary>
		public  event System.Action<FilterablePerformerWorksBrowser>   Changed;
		
		private readonly Zalsabex.Broker.Api.PerformerLite                 _performer;
		private          Zalsabex.Client.Models.PerformerWorksBrowser      _browser;
		private          Zalsabex.Broker.Api.PerformerWorksBrowser         _brokerbrowser;
		/// <summary>
		/// Set once by Discard and never cleared; the Load callback checks it to reject results
		/// that arrive late.
		/// </summary>
		private          bool                                          _isdead = false;
		private          string                                        _ordering;
		private          bool                                          _ascending;
		private          string                                        _catalog_numbering_system;
		private          string                                        _text_filter;
		private          bool                                          _require_in_library;
		private          bool                                          _exclude_in_library;
		private          bool                                          _require_is_favorite;
		private          Zalsabex.Broker.Api.CriteriaMode                  _periods_mode;
		private          Zalsabex.Broker.Api.CriteriaMode                  _forms_mode;
		private          Zalsabex.Broker.Api.CriteriaMode                  _instrumentations_mode;

		public FilterablePerformerWorksBrowser(Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.PerformerLite performer) : base(library, profile)
		{
			_performer = performer;
		}

		/// <summary>
		/// Marks the state as loading and sends an asynchronous request, whose callback may run
		/// after Discard. cb_loaded may be null and is called only on success. On failure only the
		/// status changes, and any browser loaded earlier stays in place.
		/// </summary>
		public void Load(System.Action cb_loaded)
		{
			LoadState.LoadStatusEnum = Zalsabex.Client.LoadState.StatusEnum.Loading;
			_library.BrowsePerformerWorks(_profile, _performer, BuildSpec(), 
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

						// The previous broker browser is unhooked before it is replaced, otherwise
						// its events would keep raising Changed here after a reload.
						if (_brokerbrowser != null)
						{
							_brokerbrowser.Changed -= ev_broker_changed;
						}
						_brokerbrowser = result.Value;
						_brokerbrowser.Changed += ev_broker_changed;

						// The old client wrapper is discarded before a new one is built around the
						// fresh result.
						if (_browser != null)
						{
							_browser.Discard();
						}
						_browser = new Zalsabex.Client.Models.PerformerWorksBrowser(result.Value);

						// Raised before cb_loaded, so listeners already see the new Browser and
						// FilterInfo.
						OnChanged();

						if (cb_loaded != null) cb_loaded();
					}
					else
					{
						LoadState.LoadStatusEnum = Zalsabex.Client.LoadState.StatusEnum.ErrorUnknown;
					}
				});
		}

		/// <summary>
		/// Null until the first successful Load; CatalogNumberingSystems checks for this.
		/// </summary>
		public Zalsabex.Broker.Api.WorkBrowserFilterInfo FilterInfo { get { return _brokerbrowser?.FilterInfo; } }
		public Zalsabex.Client.Models.PerformerWorksBrowser Browser { get {return _browser; } }

		private Zalsabex.Broker.Api.WorkBrowserSpec BuildSpec()
		{
			// Filter = { ... } is a nested initializer: it sets members on the Filter object the
			// new spec already holds rather than creating one, so that object must exist. Mode
			// fields are read directly and everything else goes through the properties.
			return new Zalsabex.Broker.Api.WorkBrowserSpec
			{
				Ordering                 = this.Ordering,
				OrderingIsAscending      = this.OrderingIsAscending,
				CatalogNumberingSystem   = this.CatalogNumberingSystem,
				Filter                   = 
					{
						TextFilter                  = this.TextFilter,
						RequireInLibrary            = this.RequireInLibrary,
						ExcludeInLibrary            = this.ExcludeInLibrary,
						RequireIsFavorite           = this.RequireIsFavorite,
						PeriodsMode                 = _periods_mode,
						RequirePeriods              = this.Periods.ToRequireList(),
						ExcludePeriods              = this.Periods.ToExcludeList(),
						FormsMode                   = _forms_mode,
						RequireForms                = this.Forms.ToRequireList(),
						ExcludeForms                = this.Forms.ToExcludeList(),
						InstrumentationsMode        = _instrumentations_mode,
						RequireInstrumentations     = this.Instrumentations.ToRequireList(),
						ExcludeInstrumentations     = this.Instrumentations.ToExcludeList(),
					}
			};
		}


		/// <summary>
		/// GetSections recognises CompositionDate, Title and CatalogNumber and yields no sections
		/// for any other value. Setting this does not reload; Load must be called to apply it.
		/// </summary>
		public string Ordering {
			get { return _ordering; }
			set { _ordering = value; OnChanged(); }
		}

		public bool OrderingIsAscending {
			get { return _ascending; }
			set { _ascending = value; OnChanged(); }
		}

		public string CatalogNumberingSystem {
			get { return _catalog_numbering_system; }
			set { _catalog_numbering_system = value; OnChanged(); }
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

		/// <summary>
		/// Builds a new list on every read. Systems counted only once are dropped and the rest are
		/// sorted by count, highest first, so counts A=5, B=1, C=3 give [A, C]. Before any load the
		/// list is empty.
		/// </summary>
		public QuameRio.ListDataSource<string> CatalogNumberingSystems { get {
			if (FilterInfo == null) return new QuameRio.ListDataSource<string>();
			return new QuameRio.ListDataSource<string>(FilterInfo.CatalogNumberingSystems.Where(x=>x.Count>1)
				.OrderByDescending(x=>x.Count)
				.Select(x=>x.Value));
		} }

		public Zalsabex.Broker.Api.CriteriaMode PeriodsMode {
			get { return _periods_mode; }
			set { _periods_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode FormsMode {
			get { return _forms_mode; }
			set { _forms_mode = value; OnChanged(); }
		}

		public Zalsabex.Broker.Api.CriteriaMode InstrumentationsMode {
			get { return _instrumentations_mode; }
			set { _instrumentations_mode = value; OnChanged(); }
		}
		

		private void OnChanged()
		{
			Changed?.Invoke(this);
		}

		/// <summary>
		/// Forwards broker changes as this object's Changed and ignores the argument.
		/// </summary>
		private void ev_broker_changed(Zalsabex.Broker.Api.PerformerWorksBrowser a)
		{
			OnChanged();
		}
		/// <summary>
		/// Calling it more than once is harmless. After the first call a pending Load result is
		/// discarded instead of installed. The broker browser reference is kept and only unhooked.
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
		}

		/// <summary>
		/// Returns null when nothing is loaded or the ordering is not recognised. offset is passed
		/// through to BuildSections unchanged.
		/// </summary>
		public IDataSource GetSections(int offset)
		{
			if (_browser == null) return null;
			if (Ordering == "CompositionDate")
			{
				// A SortKey of four or more characters, other than 99999999, stays the key, and
				// every other item gets an empty key. The second function keeps at most the first
				// four characters, so 17850312 becomes 1785 and an empty key stays empty.
				return _browser.Items.BuildSections(offset, x => x.SortKey.Length>=4 && x.SortKey != "99999999" ? x.SortKey : "", longstring => longstring.Substring(0, Math.Min(4, longstring.Length)));
			}
			if (Ordering == "Title")
			{
				// The key is the first character of SortKey, and the second function upper-cases
				// it, so allegro gives A. An empty SortKey gives the default char as a
				// one-character string.
				return _browser.Items.BuildSections(offset, x => x.SortKey.FirstOrDefault().ToString(), longstring => longstring.ToUpper());
			}
			if (Ordering == "CatalogNumber")
			{
				// Catalog numbers serve whole as both key and label, with no shortening.
				return _browser.Items.BuildSections(offset, x => x.SortKey, longstring => longstring);
			}
			return null;
			
		}
	}
}
