/*
 * Holds a performer search as an editable list of focus units, plus loose fields for modes, flags
 * and ordering, and converts it to and from a PerformerQueryCriteria used by the broker. The
 * criteria constructor turns each require/exclude list into units marked "+" or "-".
 * ToQueryCriteria gathers them back by exact unit type and sign, so the two methods must change
 * together whenever a criterion is added. Cloning and bookmarking both go through ToQueryCriteria,
 * and a bookmark stores the broker's serialized query bytes as base64 text. The remaining members
 * let a UI read, add, count, find and remove units of one kind, change modes and ordering, and
 * report how the current sort can be jumped through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zalsabex.Client.Models;
using Zalsabex.Client;
using Zalsabex.Broker.Api;

using Base;
using Zendazo.Runtime;

namespace Zalsabex.Client.Models
{
	public class PerformerFocus : BrowserFocus, IJumpTo
	{
		/// <summary>
		/// Creates an empty focus with no units; the fields keep their declared defaults, such as
		/// ascending direction.
		/// </summary>
		public PerformerFocus()
		{
		}
		/// <summary>
		/// Rebuilds the editable state from criteria. Every element of a require list becomes a
		/// unit with PlusMinus "+", and every element of an exclude list becomes one with "-". Unit
		/// order in the list follows the order of these loops. Scalar settings such as modes,
		/// flags, ordering and filter are copied into fields or into single units afterwards.
		/// </summary>
		public PerformerFocus(PerformerQueryCriteria c)
		{
			foreach (TagLite s in c.RequirePerformerTags)
			{
				Add(new PerformerTagFocusUnit(s) {Parent = this, PlusMinus = "+"});
			}
			foreach (TagLite s in c.ExcludePerformerTags)
			{
				Add(new PerformerTagFocusUnit(s) {Parent = this, PlusMinus = "-"});
			}
			foreach (TagLite s in c.RequireComposerTags)
			{
				Add(new ComposerTagFocusUnit(s) {Parent = this, PlusMinus = "+"});
			}
			foreach (TagLite s in c.ExcludeComposerTags)
			{
				Add(new ComposerTagFocusUnit(s) {Parent = this, PlusMinus = "-"});
			}
			foreach (string s in c.RequireCountries)
			{
				Add(new CountryFocusUnit() {Parent = this, Value = s, PlusMinus = "+"});
			}
			foreach (string s in c.ExcludeCountries)
			{
				Add(new CountryFocusUnit() {Parent = this, Value = s, PlusMinus = "-"});
			}
			foreach (string s in c.RequireBirthPlaces)
			{
				Add(new BirthPlaceFocusUnit() {Parent = this, Value = s, PlusMinus = "+"});
			}
			foreach (string s in c.ExcludeBirthPlaces)
			{
				Add(new BirthPlaceFocusUnit() {Parent = this, Value = s, PlusMinus = "-"});
			}
			foreach (string s in c.RequireDeathPlaces)
			{
				Add(new DeathPlaceFocusUnit() {Parent = this, Value = s, PlusMinus = "+"});
			}
			foreach (string s in c.ExcludeDeathPlaces)
			{
				Add(new DeathPlaceFocusUnit() {Parent = this, Value = s, PlusMinus = "-"});
			}
			foreach (Location s in c.RequireLocations)
			{
				Add(new LocationFocusUnit(s) {Parent = this, PlusMinus = "+"});
			}
			foreach (Location s in c.ExcludeLocations)
			{
				Add(new LocationFocusUnit(s) {Parent = this, PlusMinus = "-"});
			}
			foreach (string s in c.RequirePeriods)
			{
				Add(new PeriodFocusUnit() {Parent = this, Value = s, PlusMinus = "+"});
			}
			foreach (string s in c.ExcludePeriods)
			{
				Add(new PeriodFocusUnit() {Parent = this, Value = s, PlusMinus = "-"});
			}
			// Only one genre representation is loaded, chosen by the library setting: GenreLite
			// objects when localized names are on, plain strings otherwise. The lists for the
			// other representation are ignored here. ToQueryCriteria still emits both, leaving the
			// unused pair empty.
			if (RootBase.Instance.Broker.Library.IsLocalizedNamesEnabled)
			{
				foreach (GenreLite s in c.RequireGenreObjects)
				{
					Add(new GenreLiteFocusUnit(s) {Parent = this, PlusMinus = "+"});
				}
				foreach (GenreLite s in c.ExcludeGenreObjects)
				{
					Add(new GenreLiteFocusUnit(s) {Parent = this, PlusMinus = "-"});
				}
			}
			else
			{
				foreach (string s in c.RequireGenres)
				{
					Add(new GenreFocusUnit() {Parent = this, Value = s, PlusMinus = "+"});
				}
				foreach (string s in c.ExcludeGenres)
				{
					Add(new GenreFocusUnit() {Parent = this, Value = s, PlusMinus = "-"});
				}
			}
			// Bounds are copied only when present. ToQueryCriteria later treats a bound of 0 as
			// absent, so a year range survives a round trip only for nonzero years.
			if (c.MinYearAlive.HasValue)
			{
				Get<AliveYearFocusUnit>().Min = c.MinYearAlive.Value;
			}
			if (c.MaxYearAlive.HasValue)
			{
				Get<AliveYearFocusUnit>().Max = c.MaxYearAlive.Value;
			}
			if (c.MinYearActive.HasValue)
			{
				Get<ActiveYearFocusUnit>().Min = c.MinYearActive.Value;
			}
			if (c.MaxYearActive.HasValue)
			{
				Get<ActiveYearFocusUnit>().Max = c.MaxYearActive.Value;
			}
			// Performer types are held in two units, one fetched for the "+" sign and one for the
			// "-" sign, and each receives the whole list in one call rather than one unit per
			// type.
			this.GetNoAdd<PerformerTypesFocusUnit>("+").Add(c.RequireTypes);
			this.GetNoAdd<PerformerTypesFocusUnit>("-").Add(c.ExcludeTypes);
			_birth_place_mode = c.BirthPlacesMode;
			_death_place_mode = c.DeathPlacesMode;
			_country_mode = c.CountriesMode;
			_period_mode = c.PeriodsMode;
			_genre_mode = c.GenresMode;
			// Unlike the year bounds, the album counts are kept as nullable values, so a minimum
			// of 0 albums is still passed back by ToQueryCriteria.
			if (c.MinAlbumCount.HasValue)
			{
				Get<AlbumCountFocusUnit>().Min = c.MinAlbumCount.Value;
			}
			if (c.MaxAlbumCount.HasValue)
			{
				Get<AlbumCountFocusUnit>().Max = c.MaxAlbumCount.Value;
			}

			_favorites = c.RequireIsFavorite;
			_classical = c.RequireIsClassicalComposer;

			// For each of these tri-state flags, require takes precedence: if both require and
			// exclude are set, only the "+" branch runs. Value 1 marks the flag as active, and
			// PlusMinus records which way it applies.
			if (c.RequireHasGenres)
			{
				this.Get<HasGenresFocusUnit>().Value = 1;
				this.Get<HasGenresFocusUnit>().PlusMinus = "+";
			}
			else if (c.ExcludeHasGenres)
			{
				this.Get<HasGenresFocusUnit>().Value = 1;
				this.Get<HasGenresFocusUnit>().PlusMinus = "-";
			}

			if (c.RequireIsExportSupported)
			{
				this.Get<ExportableFocusUnit>().Value = 1;
				this.Get<ExportableFocusUnit>().PlusMinus = "+";
			}
			else if (c.ExcludeIsExportSupported)
			{
				this.Get<ExportableFocusUnit>().Value = 1;
				this.Get<ExportableFocusUnit>().PlusMinus = "-";
			}

			if (c.RequireIsComposerExportSupported)
			{
				this.Get<ComposerExportableFocusUnit>().Value = 1;
				this.Get<ComposerExportableFocusUnit>().PlusMinus = "+";
			}
			else if (c.ExcludeIsComposerExportSupported)
			{
				this.Get<ComposerExportableFocusUnit>().Value = 1;
				this.Get<ComposerExportableFocusUnit>().PlusMinus = "-";
			}

			if (c.RequireIsBanned)
			{
				this.Get<PerformerBansFocusUnit>().Value = 1;
				this.Get<PerformerBansFocusUnit>().PlusMinus = "+";
			}
			else if (c.ExcludeIsBanned)
			{
				this.Get<PerformerBansFocusUnit>().Value = 1;
				this.Get<PerformerBansFocusUnit>().PlusMinus = "-";
			}

			// The ordering settings are kept in plain fields and written back unchanged by
			// ToQueryCriteria.
			_order = c.Ordering.Ordering;
			_direction = c.Ordering.Direction;
			_lastnamesort = c.Ordering.OrderByLastFirstName;
			_composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
			_datesort = c.Ordering.AlbumDatePreference;

			// These two assignments write to the caller's criteria object c, not to this focus.
			// ToQueryCriteria sets the same fields again from the current localization and UI
			// language.
			c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
			c.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
			// A null filter leaves the filter unit untouched. ToQueryCriteria sends the filter
			// only when that unit reports it is not empty.
			if (c.TextFilter != null)
			{
				Get<FilterFocusUnit>().Value = c.TextFilter;
			}
		}

		/// <summary>
		/// Copies by a round trip through criteria. The clone gets new units and holds only what
		/// PerformerQueryCriteria can carry.
		/// </summary>
		public object method_clone()
		{
			return new PerformerFocus(ToQueryCriteria());
		}

		/// <summary>
		/// Saves asynchronously. The result map has "type" set to "performer" and "focusdata" set
		/// to the base64 of the broker-serialized criteria. cb receives null if serialization
		/// fails, and is called from the serializer's callback, not before this method returns.
		/// </summary>
		public void method_save_for_bookmark(Action<ZendazoMap> cb)
		{
			JDictionary d = new JDictionary();
			d["type"] = "performer";

			RootBase.Instance.Broker.Library.SerializePerformerQuery(ToQueryCriteria(), delegate(Result<byte[]> res) {
				if (res.IsSuccess)
				{
					// The key is added only on success, so a map passed to cb always carries
					// "focusdata".
					d["focusdata"] = Convert.ToBase64String(res.Value);
					cb(BrooJSON.Convert(d));
				}
				else
				{
					cb(null);
				}
			});
		}

		/// <summary>
		/// Reverses method_save_for_bookmark: it reads "focusdata", base64-decodes it and asks the
		/// broker to deserialize, then passes cb a new focus or null on failure. A map that is not
		/// a Dictionary&lt;object, object&gt; holding a string under "focusdata" throws here,
		/// synchronously, instead of reaching cb.
		/// </summary>
		public static void restore_from_bookmark(ZendazoMap d, Action<PerformerFocus> cb)
		{
			RootBase.Instance.Broker.Library.DeserializePerformerQuery(Convert.FromBase64String((string) ((Dictionary<object, object>) BrooJSON.Convert(d))["focusdata"]), delegate(Result<PerformerQueryCriteria> res) {
				cb(res.IsSuccess ? new PerformerFocus(res.Value) : null);
			});
		}

		/// <summary>
		/// Builds fresh criteria from the current units and fields. Each list is a new List filled
		/// from a filtered pass over _list, so later edits to this focus do not change the returned
		/// lists.
		/// </summary>
		public PerformerQueryCriteria ToQueryCriteria()
		{
			PerformerQueryCriteria c = new PerformerQueryCriteria();

			// Matching uses exact runtime type with GetType() ==, so units of a derived class are
			// not collected into these lists. The find and remove methods below use "is", which
			// also matches derived types.
			c.RequirePerformerTags = new List<TagLite>(_list.Where(x => x.GetType() == typeof(PerformerTagFocusUnit) && x.PlusMinus == "+").Select(x => ((PerformerTagFocusUnit) x).Value));
			c.ExcludePerformerTags = new List<TagLite>(_list.Where(x => x.GetType() == typeof(PerformerTagFocusUnit) && x.PlusMinus == "-").Select(x => ((PerformerTagFocusUnit) x).Value));
			c.RequireComposerTags = new List<TagLite>(_list.Where(x => x.GetType() == typeof(ComposerTagFocusUnit) && x.PlusMinus == "+").Select(x => ((ComposerTagFocusUnit) x).Value));
			c.ExcludeComposerTags = new List<TagLite>(_list.Where(x => x.GetType() == typeof(ComposerTagFocusUnit) && x.PlusMinus == "-").Select(x => ((ComposerTagFocusUnit) x).Value));
			c.RequireCountries = new List<string>(_list.Where(x => x.GetType() == typeof(CountryFocusUnit) && x.PlusMinus == "+").Select(x => ((StringFocusUnit) x).Value));
			c.ExcludeCountries = new List<string>(_list.Where(x => x.GetType() == typeof(CountryFocusUnit) && x.PlusMinus == "-").Select(x => ((StringFocusUnit) x).Value));
			c.RequireBirthPlaces = new List<string>(_list.Where(x => x.GetType() == typeof(BirthPlaceFocusUnit) && x.PlusMinus == "+").Select(x => ((StringFocusUnit) x).Value));
			c.ExcludeBirthPlaces = new List<string>(_list.Where(x => x.GetType() == typeof(BirthPlaceFocusUnit) && x.PlusMinus == "-").Select(x => ((StringFocusUnit) x).Value));
			c.RequireDeathPlaces = new List<string>(_list.Where(x => x.GetType() == typeof(DeathPlaceFocusUnit) && x.PlusMinus == "+").Select(x => ((StringFocusUnit) x).Value));
			c.ExcludeDeathPlaces = new List<string>(_list.Where(x => x.GetType() == typeof(DeathPlaceFocusUnit) && x.PlusMinus == "-").Select(x => ((StringFocusUnit) x).Value));
			// Both genre lists are always filled from whatever genre units exist. After the
			// constructor, one pair is empty, depending on the localized-names setting at load
			// time.
			c.RequireGenres = new List<string>(_list.Where(x => x.GetType() == typeof(GenreFocusUnit) && x.PlusMinus == "+").Select(x => ((StringFocusUnit) x).Value));
			c.ExcludeGenres = new List<string>(_list.Where(x => x.GetType() == typeof(GenreFocusUnit) && x.PlusMinus == "-").Select(x => ((StringFocusUnit) x).Value));
			c.RequireGenreObjects = new List<GenreLite>(_list.Where(x => x.GetType() == typeof(GenreLiteFocusUnit) && x.PlusMinus == "+").Select(x => ((GenreLiteFocusUnit) x).Value));
			c.ExcludeGenreObjects = new List<GenreLite>(_list.Where(x => x.GetType() == typeof(GenreLiteFocusUnit) && x.PlusMinus == "-").Select(x => ((GenreLiteFocusUnit) x).Value));
			c.RequireLocations = new List<Location>(_list.Where(x => x.GetType() == typeof(LocationFocusUnit) && x.PlusMinus == "+").Select(x => ((LocationFocusUnit) x).Value));
			c.ExcludeLocations = new List<Location>(_list.Where(x => x.GetType() == typeof(LocationFocusUnit) && x.PlusMinus == "-").Select(x => ((LocationFocusUnit) x).Value));
			c.RequirePeriods = new List<string>(_list.Where(x => x.GetType() == typeof(PeriodFocusUnit) && x.PlusMinus == "+").Select(x => ((StringFocusUnit) x).Value));
			c.ExcludePeriods = new List<string>(_list.Where(x => x.GetType() == typeof(PeriodFocusUnit) && x.PlusMinus == "-").Select(x => ((StringFocusUnit) x).Value));
			// SelectMany flattens every type held by each matching types unit. For example, a "+"
			// unit holding two types and another "+" unit holding one give RequireTypes three
			// entries.
			c.RequireTypes = new List<PerformerType>(_list.Where(x => x.GetType() == typeof(PerformerTypesFocusUnit) && x.PlusMinus == "+").SelectMany(x => ((PerformerTypesFocusUnit) x).GetAll()));
			c.ExcludeTypes = new List<PerformerType>(_list.Where(x => x.GetType() == typeof(PerformerTypesFocusUnit) && x.PlusMinus == "-").SelectMany(x => ((PerformerTypesFocusUnit) x).GetAll()));
			c.BirthPlacesMode = _birth_place_mode;
			c.DeathPlacesMode = _death_place_mode;
			c.CountriesMode = _country_mode;
			c.PeriodsMode = _period_mode;
			c.GenresMode = _genre_mode;

			// Zero means "no bound". Min 1850 and Max 0 give MinYearAlive = 1850 with MaxYearAlive
			// left unset, and a real bound of year 0 cannot be expressed.
			AliveYearFocusUnit alive_year = GetNoAdd<AliveYearFocusUnit>();
			if (alive_year.Min != 0)
			{
				c.MinYearAlive = alive_year.Min;
			}
			if (alive_year.Max != 0)
			{
				c.MaxYearAlive = alive_year.Max;
			}
			ActiveYearFocusUnit active_year = GetNoAdd<ActiveYearFocusUnit>();
			if (active_year.Min != 0)
			{
				c.MinYearActive = active_year.Min;
			}
			if (active_year.Max != 0)
			{
				c.MaxYearActive = active_year.Max;
			}
			// HasValue is checked here rather than zero, matching the nullable Min/Max of the
			// album count unit.
			AlbumCountFocusUnit albumcount = GetNoAdd<AlbumCountFocusUnit>();
			if (albumcount.Min.HasValue)
			{
				c.MinAlbumCount = albumcount.Min.Value;
			}
			if (albumcount.Max.HasValue)
			{
				c.MaxAlbumCount = albumcount.Max.Value;
			}

			// One variable is reused for four flag units. Each unit yields at most one of its
			// require/exclude pair, because PlusMinus cannot be both "+" and "-". A Value of 0
			// yields neither.
			IntFocusUnit has_genres = GetNoAdd<HasGenresFocusUnit>();
			if (has_genres.Value != 0 && has_genres.PlusMinus == "+")
			{
				c.RequireHasGenres = true;
			}
			if (has_genres.Value != 0 && has_genres.PlusMinus == "-")
			{
				c.ExcludeHasGenres = true;
			}

			has_genres = GetNoAdd<ExportableFocusUnit>();
			if (has_genres.Value != 0 && has_genres.PlusMinus == "+")
			{
				c.RequireIsExportSupported = true;
			}
			if (has_genres.Value != 0 && has_genres.PlusMinus == "-")
			{
				c.ExcludeIsExportSupported = true;
			}

			has_genres = GetNoAdd<ComposerExportableFocusUnit>();
			if (has_genres.Value != 0 && has_genres.PlusMinus == "+")
			{
				c.RequireIsComposerExportSupported = true;
			}
			if (has_genres.Value != 0 && has_genres.PlusMinus == "-")
			{
				c.ExcludeIsComposerExportSupported = true;
			}

			has_genres = GetNoAdd<PerformerBansFocusUnit>();
			if (has_genres.Value != 0 && has_genres.PlusMinus == "+")
			{
				c.RequireIsBanned = true;
			}
			if (has_genres.Value != 0 && has_genres.PlusMinus == "-")
			{
				c.ExcludeIsBanned = true;
			}

			// The favorite and classical flags are stored as plain booleans and copied straight
			// through.
			c.RequireIsFavorite = _favorites;
			c.RequireIsClassicalComposer = _classical;

			// The filter goes out only when the unit is not empty, so the criteria text filter
			// otherwise keeps whatever a new PerformerQueryCriteria starts with.
			FilterFocusUnit filter = GetNoAdd<FilterFocusUnit>();
			if (!filter.IsEmpty)
			{
				c.TextFilter = filter.Value;
			}
			c.Ordering.Ordering = _order;
			c.Ordering.Direction = _direction;
			c.Ordering.OrderByLastFirstName = _lastnamesort;
			c.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
			c.Ordering.AlbumDatePreference = _datesort;
			// Language settings come from the current app state, not from this focus, so the same
			// focus may yield different criteria after a language change.
			c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
			c.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;

			return c;
		}

		// ============================================================================
		// Accessors
		// ============================

		public AliveYearFocusUnit property_alive_year
		{
			// Returns the year unit that ToQueryCriteria reads, so edits through it show up in the
			// next query.
			get
			{
				return GetNoAdd<AliveYearFocusUnit>();
			}
		}
		public ActiveYearFocusUnit property_active_year
		{
			get
			{
				return GetNoAdd<ActiveYearFocusUnit>();
			}
		}

		/// <summary>
		/// Setters for plain fields store the value and then call n(). The mode setters further
		/// down call OnChanged() instead.
		/// </summary>
		public bool property_favorites
		{
			get
			{
				return _favorites;
			}
			set
			{
				_favorites = value;
				n();
			}
		}
		public bool property_classical
		{
			get
			{
				return _classical;
			}
			set
			{
				_classical = value;
				n();
			}
		}
		public IntFocusUnit property_has_genres
		{
			get
			{
				return GetNoAdd<HasGenresFocusUnit>();
			}
		}
		public IntRangeFocusUnit property_album_count
		{
			get
			{
				return GetNoAdd<AlbumCountFocusUnit>();
			}
		}
		public IntFocusUnit property_is_exportable
		{
			get
			{
				return GetNoAdd<ExportableFocusUnit>();
			}
		}
		public IntFocusUnit property_is_composer_exportable
		{
			get
			{
				return GetNoAdd<ComposerExportableFocusUnit>();
			}
		}
		public IntFocusUnit property_bans
		{
			get
			{
				return GetNoAdd<PerformerBansFocusUnit>();
			}
		}
		public PerformerTypesFocusUnit property_performer_types
		{
			get
			{
				return GetNoAdd<PerformerTypesFocusUnit>();
			}
		}
		/// <summary>
		/// Getter and setter work on the same filter unit that ToQueryCriteria checks with IsEmpty.
		/// </summary>
		public string property_text_filter
		{
			get
			{
				FilterFocusUnit f = GetNoAdd<FilterFocusUnit>();
				return f.Value;
			}
			set
			{
				GetNoAdd<FilterFocusUnit>().Value = value;
				n();
			}
		}

		public PerformerOrdering property_order
		{
			get
			{
				return _order;
			}
			set
			{
				_order = value;
				n();
			}
		}
		public OrderingDirection property_direction
		{
			get
			{
				return _direction;
			}
			set
			{
				_direction = value;
				n();
			}
		}
		public bool property_order_by_last_name
		{
			get
			{
				return _lastnamesort;
			}
			set
			{
				_lastnamesort = value;
				n();
			}
		}
		public bool property_order_composers_by_last_name
		{
			get
			{
				return _composerlastnamesort;
			}
			set
			{
				_composerlastnamesort = value;
				n();
			}
		}
		public AlbumDatePreference property_date_order_mode
		{
			get
			{
				return _datesort;
			}
			set
			{
				_datesort = value;
				n();
			}
		}

		/// <summary>
		/// Each count includes both "+" and "-" units of exactly that type; derived unit types are
		/// not counted.
		/// </summary>
		public int property_location_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(LocationFocusUnit)).Count();
			}
		}
		public int property_genre_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(GenreFocusUnit)).Count();
			}
		}
		public int property_genreobject_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(GenreLiteFocusUnit)).Count();
			}
		}
		public int property_performer_tag_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(PerformerTagFocusUnit)).Count();
			}
		}
		public int property_composer_tag_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(ComposerTagFocusUnit)).Count();
			}
		}
		public int property_country_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(CountryFocusUnit)).Count();
			}
		}
		public int property_birth_place_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(BirthPlaceFocusUnit)).Count();
			}
		}
		public int property_death_place_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(DeathPlaceFocusUnit)).Count();
			}
		}
		public int property_period_count
		{
			get
			{
				return _list.Where(x => x.GetType() == typeof(PeriodFocusUnit)).Count();
			}
		}
		/// <summary>
		/// Each clear removes every unit of exactly one type directly from _list, whatever its
		/// sign, then raises a single OnChanged.
		/// </summary>
		public void method_clear_locations()
		{
			_list.RemoveAll(x => x.GetType() == typeof(LocationFocusUnit));
			OnChanged();
		}
		public void method_clear_genres()
		{
			_list.RemoveAll(x => x.GetType() == typeof(GenreFocusUnit));
			OnChanged();
		}
		public void method_clear_genreobjects()
		{
			_list.RemoveAll(x => x.GetType() == typeof(GenreLiteFocusUnit));
			OnChanged();
		}
		public void method_clear_performer_tags()
		{
			_list.RemoveAll(x => x.GetType() == typeof(PerformerTagFocusUnit));
			OnChanged();
		}
		public void method_clear_composer_tags()
		{
			_list.RemoveAll(x => x.GetType() == typeof(ComposerTagFocusUnit));
			OnChanged();
		}
		public void method_clear_countries()
		{
			_list.RemoveAll(x => x.GetType() == typeof(CountryFocusUnit));
			OnChanged();
		}
		public void method_clear_birth_places()
		{
			_list.RemoveAll(x => x.GetType() == typeof(BirthPlaceFocusUnit));
			OnChanged();
		}
		public void method_clear_death_places()
		{
			_list.RemoveAll(x => x.GetType() == typeof(DeathPlaceFocusUnit));
			OnChanged();
		}
		public void method_clear_periods()
		{
			_list.RemoveAll(x => x.GetType() == typeof(PeriodFocusUnit));
			OnChanged();
		}
		/// <summary>
		/// Each lookup returns the first unit of that kind whose Value equals val by ==, or null
		/// when none matches. Any sign matches.
		/// </summary>
		public LocationFocusUnit constmethod_get_location(Location val)
		{
			return (LocationFocusUnit) _list.Where(x => x is LocationFocusUnit && ((LocationFocusUnit) x).Value == val).FirstOrDefault();
		}
		public GenreFocusUnit constmethod_get_genre(string val)
		{
			return (GenreFocusUnit) _list.Where(x => x is GenreFocusUnit && ((GenreFocusUnit) x).Value == val).FirstOrDefault();
		}
		public GenreLiteFocusUnit constmethod_get_genreobject(GenreLite val)
		{
			return (GenreLiteFocusUnit) _list.Where(x => x is GenreLiteFocusUnit && ((GenreLiteFocusUnit) x).Value == val).FirstOrDefault();
		}
		public PerformerTagFocusUnit constmethod_get_performer_tag(TagLite val)
		{
			return (PerformerTagFocusUnit) _list.Where(x => x is PerformerTagFocusUnit && ((PerformerTagFocusUnit) x).Value == val).FirstOrDefault();
		}
		public ComposerTagFocusUnit constmethod_get_composer_tag(TagLite val)
		{
			return (ComposerTagFocusUnit) _list.Where(x => x is ComposerTagFocusUnit && ((ComposerTagFocusUnit) x).Value == val).FirstOrDefault();
		}
		public CountryFocusUnit constmethod_get_country(string val)
		{
			return (CountryFocusUnit) _list.Where(x => x is CountryFocusUnit && ((CountryFocusUnit) x).Value == val).FirstOrDefault();
		}
		public BirthPlaceFocusUnit constmethod_get_birth_place(string val)
		{
			return (BirthPlaceFocusUnit) _list.Where(x => x is BirthPlaceFocusUnit && ((BirthPlaceFocusUnit) x).Value == val).FirstOrDefault();
		}
		public DeathPlaceFocusUnit constmethod_get_death_place(string val)
		{
			return (DeathPlaceFocusUnit) _list.Where(x => x is DeathPlaceFocusUnit && ((DeathPlaceFocusUnit) x).Value == val).FirstOrDefault();
		}
		public PeriodFocusUnit constmethod_get_period(string val)
		{
			return (PeriodFocusUnit) _list.Where(x => x is PeriodFocusUnit && ((PeriodFocusUnit) x).Value == val).FirstOrDefault();
		}
		/// <summary>
		/// The add methods set Parent and the value but not PlusMinus, so new units keep the unit's
		/// own default sign, unlike those created by the criteria constructor.
		/// </summary>
		public void method_add_location(Location s)
		{
			Add(new LocationFocusUnit(s) { Parent = this});
		}
		public void method_add_genre(string s)
		{
			Add(new GenreFocusUnit() { Parent = this, Value = s});
		}
		public void method_add_genreobject(GenreLite s)
		{
			Add(new GenreLiteFocusUnit(s) { Parent = this});
		}
		public void method_add_performer_tag(TagLite s)
		{
			Add(new PerformerTagFocusUnit(s) { Parent = this});
		}
		public void method_add_composer_tag(TagLite s)
		{
			Add(new ComposerTagFocusUnit(s) { Parent = this});
		}
		public void method_add_country(string s)
		{
			Add(new CountryFocusUnit() { Parent = this, Value = s});
		}
		public void method_add_birth_place(string s)
		{
			Add(new BirthPlaceFocusUnit() { Parent = this, Value = s});
		}
		public void method_add_death_place(string s)
		{
			Add(new DeathPlaceFocusUnit() { Parent = this, Value = s});
		}
		public void method_add_period(string s)
		{
			Add(new PeriodFocusUnit() { Parent = this, Value = s});
		}
		/// <summary>
		/// Each remove passes RemoveIf a predicate that matches the unit kind and value; a unit of
		/// either sign matches.
		/// </summary>
		public void method_remove_location(Location s)
		{
			RemoveIf(fu => fu is LocationFocusUnit && ((LocationFocusUnit) fu).Value == s);
		}
		public void method_remove_genre(string s)
		{
			RemoveIf(fu => fu is GenreFocusUnit && ((GenreFocusUnit) fu).Value == s);
		}
		public void method_remove_genreobject(GenreLite s)
		{
			RemoveIf(fu => fu is GenreLiteFocusUnit && ((GenreLiteFocusUnit) fu).Value == s);
		}
		public void method_remove_performer_tag(TagLite s)
		{
			RemoveIf(fu => fu is PerformerTagFocusUnit && ((PerformerTagFocusUnit) fu).Value == s);
		}
		public void method_remove_composer_tag(TagLite s)
		{
			RemoveIf(fu => fu is ComposerTagFocusUnit && ((ComposerTagFocusUnit) fu).Value == s);
		}
		public void method_remove_country(string s)
		{
			RemoveIf(fu => fu is CountryFocusUnit && ((CountryFocusUnit) fu).Value == s);
		}
		public void method_remove_birth_place(string s)
		{
			RemoveIf(fu => fu is BirthPlaceFocusUnit && ((BirthPlaceFocusUnit) fu).Value == s);
		}
		public void method_remove_death_place(string s)
		{
			RemoveIf(fu => fu is DeathPlaceFocusUnit && ((DeathPlaceFocusUnit) fu).Value == s);
		}
		public void method_remove_period(string s)
		{
			RemoveIf(fu => fu is PeriodFocusUnit && ((PeriodFocusUnit) fu).Value == s);
		}
		/// <summary>
		/// Mode setters raise OnChanged after storing the value; ToQueryCriteria copies each mode
		/// into the criteria field of the same name.
		/// </summary>
		public CriteriaMode property_genre_mode
		{
			get
			{
				return _genre_mode;
			}
			set
			{
				_genre_mode = value;
				OnChanged();
			}
		}
		public CriteriaMode property_period_mode
		{
			get
			{
				return _period_mode;
			}
			set
			{
				_period_mode = value;
				OnChanged();
			}
		}
		public CriteriaMode property_birth_place_mode
		{
			get
			{
				return _birth_place_mode;
			}
			set
			{
				_birth_place_mode = value;
				OnChanged();
			}
		}
		public CriteriaMode property_death_place_mode
		{
			get
			{
				return _death_place_mode;
			}
			set
			{
				_death_place_mode = value;
				OnChanged();
			}
		}
		public CriteriaMode property_country_mode
		{
			get
			{
				return _country_mode;
			}
			set
			{
				_country_mode = value;
				OnChanged();
			}
		}

		// ============================================================================
		// IJumpTo Members
		// ============================
		public string property_jump_type
		{
			get
			{
				// Goes through the explicit interface member, so both names return the same result
				// and throw in the same cases.
				return ((IJumpTo)this).JumpType;
			}
		}

		string IJumpTo.JumpType
		{
			get
			{
				// Name ordering is reported as "string", and the count and popularity orderings as
				// "numeric".
				switch (_order)
				{
					case PerformerOrdering.Name:
						return "string";
					case PerformerOrdering.MainAlbumCount:
					case PerformerOrdering.InterestingWorkCount:
					case PerformerOrdering.MostPlayed:
					case PerformerOrdering.ComposerMostPlayed:
					case PerformerOrdering.PerformerMostPopular:
					case PerformerOrdering.ComposerMostPopular:
						return "numeric";
					default:
						// Any other ordering value throws, so each new PerformerOrdering member
						// used with this focus needs a case here.
						throw new Exception("unknown order: " + _order.ToString());
				}
			}
		}

		/// <summary>
		/// Starts at the enum's default value until set by the criteria constructor or
		/// property_order. That value decides what IJumpTo.JumpType returns.
		/// </summary>
		private PerformerOrdering _order;
		private OrderingDirection _direction = OrderingDirection.Ascending;
		private bool _favorites;
		private bool _classical;
		private bool _lastnamesort;
		private bool _composerlastnamesort;
		private AlbumDatePreference _datesort;
		private CriteriaMode _period_mode = CriteriaMode.And;
		private CriteriaMode _birth_place_mode = CriteriaMode.And;
		private CriteriaMode _death_place_mode = CriteriaMode.And;
		private CriteriaMode _country_mode = CriteriaMode.And;
		/// <summary>
		/// Unlike the other modes, this one has no CriteriaMode.And default, so it starts at the
		/// enum's default value.
		/// </summary>
		private CriteriaMode _genre_mode;
	}

}
