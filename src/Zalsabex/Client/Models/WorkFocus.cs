/*
 * WorkFocus holds one browse filter for musical works. Ordering options live in private fields.
 * Form, instrumentation, period, genre, tag, location and composer conditions live in the
 * inherited _list as focus units, each marked "+" to require or "-" to exclude. The criteria
 * constructor and ToQueryCriteria convert between this state and the broker's WorkQueryCriteria,
 * and cloning and bookmark saving both go through ToQueryCriteria. A bookmark stores the
 * broker-serialized criteria as base64. The property_ and method_ members let the UI read and
 * change that state, and each setter ends by calling n() or OnChanged().
 */
namespace Zalsabex.Client.Models
{
    using System;
    using Zendazo.Runtime;
    using System.Linq;
    using Base;
    using Zalsabex.Broker.Api;
    using System.Collections.Generic;

    /// <summary>
    /// Implements IJumpTo so the jump control can ask which kind of key the current ordering sorts
    /// by.
    /// </summary>
    public class WorkFocus : BrowserFocus, IJumpTo
    {
        /// <summary>
        /// Starts at WorkOrdering's default value until the criteria constructor, property_order or
        /// property_numbering_system sets it.
        /// </summary>
        private Zalsabex.Broker.Api.WorkOrdering _order;
        /// <summary>
        /// Only read by ToQueryCriteria. It keeps its value when property_order later switches away
        /// from CatalogNumber.
        /// </summary>
        private string _numberingsystem;
        private bool _lastnamesort;
        private bool _composerlastnamesort;
        private Zalsabex.Broker.Api.AlbumDatePreference _datesort;
        /// <summary>
        /// Direction, the form, instrumentation and period modes start at fixed values, but
        /// _composer_mode has no initializer and starts at its enum's default value.
        /// </summary>
        private Zalsabex.Broker.Api.OrderingDirection _direction = Zalsabex.Broker.Api.OrderingDirection.Ascending;
        private bool _favorites;
        private bool _classical;
        private Zalsabex.Broker.Api.CriteriaMode _form_mode = Zalsabex.Broker.Api.CriteriaMode.Or;
        private Zalsabex.Broker.Api.CriteriaMode _instrumentation_mode = Zalsabex.Broker.Api.CriteriaMode.Or;
        private Zalsabex.Broker.Api.CriteriaMode _period_mode = Zalsabex.Broker.Api.CriteriaMode.Or;
        private Zalsabex.Broker.Api.CriteriaMode _composer_mode;

        public WorkFocus() : base()
        {
        }

        /// <summary>
        /// Builds a focus from broker criteria: the ordering and flag fields first, then one unit
        /// per required or excluded item with Parent set to this focus, then the match modes and
        /// the single-instance units. ToQueryCriteria reverses this mapping, so a field or list
        /// added here needs a matching line there.
        /// </summary>
        public WorkFocus(Zalsabex.Broker.Api.WorkQueryCriteria c):this()
        {
            _direction = c.Ordering.Direction;
            _order     = c.Ordering.Ordering;
            _numberingsystem = c.Ordering.NumberingSystemName;
            _favorites = c.RequireIsFavorite;
            _classical = c.RequireHasClassicalComposer;
            _lastnamesort = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
            _datesort = c.Ordering.AlbumDatePreference;
            // Require and exclude lists become the same unit type and differ only in PlusMinus.
            // For example, RequireForms ["Sonata"] and ExcludeForms ["Opera"] give two
            // FormFocusUnits marked "+" and "-".
            foreach (var f in c.RequireForms)                           this.Add(new FormFocusUnit { Parent = this, Value = f, PlusMinus = "+" });
            foreach (var f in c.ExcludeForms)                           this.Add(new FormFocusUnit { Parent = this, Value = f, PlusMinus = "-" });
            foreach (var i in c.RequireInstrumentations)                this.Add(new InstrumentationFocusUnit { Parent = this, Value = i, PlusMinus = "+" });
            foreach (var i in c.ExcludeInstrumentations)                this.Add(new InstrumentationFocusUnit { Parent = this, Value = i, PlusMinus = "-" });
            foreach (var p in c.RequirePeriods)                         this.Add(new PeriodFocusUnit { Parent = this, Value = p, PlusMinus = "+" });
            foreach (var p in c.ExcludePeriods)                         this.Add(new PeriodFocusUnit { Parent = this, Value = p, PlusMinus = "-" });
            foreach (var g in c.RequireGenres)                          this.Add(new GenreFocusUnit { Parent = this, Value = g, PlusMinus = "+" });
            foreach (var g in c.ExcludeGenres)                          this.Add(new GenreFocusUnit { Parent = this, Value = g, PlusMinus = "-" });
            // Tag, location and composer units take their value through the constructor instead of
            // a Value initializer.
            foreach (var t in c.RequireTags)                            this.Add(new TagFocusUnit(t) { Parent = this, PlusMinus = "+" });
            foreach (var t in c.ExcludeTags)                            this.Add(new TagFocusUnit(t) { Parent = this, PlusMinus = "-" });
            foreach (var l in c.RequireLocations)                       this.Add(new LocationFocusUnit(l) { Parent = this, PlusMinus = "+" });
            foreach (var l in c.ExcludeLocations)                       this.Add(new LocationFocusUnit(l) { Parent = this, PlusMinus = "-" });
            foreach (var p in c.RequireComposers)                       this.Add(new ComposerFocusUnit(p) { Parent = this, PlusMinus = "+" });
            foreach (var p in c.ExcludeComposers)                       this.Add(new ComposerFocusUnit(p) { Parent = this, PlusMinus = "-" });
            // The four match modes come straight from the criteria. Genres, tags and locations
            // have no mode here or in ToQueryCriteria.
            _period_mode = c.PeriodsMode;
            _form_mode = c.FormsMode;
            _instrumentation_mode = c.InstrumentationsMode;
            _composer_mode = c.ComposersMode;
            // The ban condition is stored as Value 1 plus a sign. If the criteria set both
            // RequireIsBanned and ExcludeIsBanned, the require branch wins and the exclude flag is
            // dropped.
            if      (c.RequireIsBanned) { this.Get<WorkBansFocusUnit>().Value = 1; this.Get<WorkBansFocusUnit>().PlusMinus = "+"; }
            else if (c.ExcludeIsBanned) { this.Get<WorkBansFocusUnit>().Value = 1; this.Get<WorkBansFocusUnit>().PlusMinus = "-"; }
            // Each performance-count bound is copied only when present, so a criteria with only a
            // minimum leaves Max on the unit unchanged.
            if (c.MinPerformanceCount.HasValue)                         this.Get<PerformanceCountFocusUnit>().Min = c.MinPerformanceCount.Value;
            if (c.MaxPerformanceCount.HasValue)                         this.Get<PerformanceCountFocusUnit>().Max = c.MaxPerformanceCount.Value;
            // A null text filter leaves its unit untouched. ToQueryCriteria copies a filter back
            // only when the unit is not IsEmpty.
            if (c.WorkTitleTextFilter != null)                          this.Get<WorkTitleFilterFocusUnit>().Value = c.WorkTitleTextFilter;
            if (c.WorkComposerTextFilter != null)                       this.Get<WorkComposerFilterFocusUnit>().Value = c.WorkComposerTextFilter;
            if (c.WorkPeriodTextFilter != null)                         this.Get<WorkPeriodFilterFocusUnit>().Value = c.WorkPeriodTextFilter;
            if (c.WorkFormTextFilter != null)                           this.Get<WorkFormFilterFocusUnit>().Value = c.WorkFormTextFilter;
            if (c.WorkInstrumentationTextFilter != null)                this.Get<WorkInstrumentationFilterFocusUnit>().Value = c.WorkInstrumentationTextFilter;
        }

        /// <summary>
        /// Clones by round-tripping through ToQueryCriteria, so only state that method writes is
        /// copied. List units whose PlusMinus is neither "+" nor "-" are not carried over.
        /// </summary>
        public object method_clone()
        {
            return new WorkFocus(ToQueryCriteria());
        }
        
        /// <summary>
        /// Hides the base member. The bookmark map is handed to cb only after the broker's
        /// asynchronous serialize call completes. On failure cb receives null.
        /// </summary>
        new public void method_save_for_bookmark(Action<ZendazoMap> cb)
        {
            JDictionary d = new JDictionary();
            // The "type" key records which kind of focus this bookmark holds.
            d["type"] = "work";
            RootBase.Instance.Broker.Library.SerializeWorkQuery(ToQueryCriteria(), new ResultCallback<byte[]>(res =>
            {
                if (res.IsSuccess)
                {
                    // The serialized criteria bytes are stored as base64 text so they fit in the
                    // JSON map.
                    d["focusdata"] = Convert.ToBase64String(res.Value);
                    cb(BrooJSON.Convert(d));
                }
                else cb(null);
            }));
        }

        /// <summary>
        /// Restores a focus from a map written by method_save_for_bookmark. The "focusdata" string
        /// is base64-decoded before the broker call, so text that is not valid base64 throws
        /// FormatException here and cb is never called.
        /// </summary>
        new static public void restore_from_bookmark(ZendazoMap d, Action<WorkFocus> cb)
        {
            RootBase.Instance.Broker.Library.DeserializeWorkQuery(
                Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]), new ResultCallback<WorkQueryCriteria>(res =>
            {
                // A failed deserialization reports null rather than an empty focus.
                cb(res.IsSuccess ? new WorkFocus(res.Value) : null);
            }));
        }
        
        /// <summary>
        /// Produces a fresh broker criteria object from the current state. The language settings
        /// come from the application's current state, not from this focus.
        /// </summary>
        public WorkQueryCriteria ToQueryCriteria()
        {
            var c = new WorkQueryCriteria();
            c.Ordering.Direction = _direction;
            c.Ordering.NumberingSystemName = _numberingsystem;
            c.Ordering.Ordering = _order;
            c.Ordering.OrderByLastFirstName = _lastnamesort;
            c.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
            c.Ordering.AlbumDatePreference = _datesort;
            c.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
            c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            c.RequireIsFavorite = _favorites;
            c.RequireHasClassicalComposer = _classical;
            // Each list keeps only units of exactly that type with the given sign, using GetType()
            // equality rather than is. For example, a FormFocusUnit "Sonata" marked "+" lands in
            // RequireForms and not in ExcludeForms.
            c.RequireForms = new List<string>(from x in _list where x.GetType()==typeof(FormFocusUnit)            && x.PlusMinus=="+" select ((FormFocusUnit)x).Value);
            c.ExcludeForms = new List<string>(from x in _list where x.GetType()==typeof(FormFocusUnit)            && x.PlusMinus=="-" select ((FormFocusUnit)x).Value);
            c.RequireInstrumentations = new List<string>(from x in _list where x.GetType()==typeof(InstrumentationFocusUnit) && x.PlusMinus=="+" select ((InstrumentationFocusUnit)x).Value);
            c.ExcludeInstrumentations = new List<string>(from x in _list where x.GetType()==typeof(InstrumentationFocusUnit) && x.PlusMinus=="-" select ((InstrumentationFocusUnit)x).Value);
            c.RequirePeriods = new List<string>(from x in _list where x.GetType()==typeof(PeriodFocusUnit)        && x.PlusMinus=="+" select ((PeriodFocusUnit)x).Value);
            c.ExcludePeriods = new List<string>(from x in _list where x.GetType()==typeof(PeriodFocusUnit)        && x.PlusMinus=="-" select ((PeriodFocusUnit)x).Value);
            c.RequireGenres = new List<string>(from x in _list where x.GetType()==typeof(GenreFocusUnit)         && x.PlusMinus=="+" select ((GenreFocusUnit)x).Value);
            c.ExcludeGenres = new List<string>(from x in _list where x.GetType()==typeof(GenreFocusUnit)         && x.PlusMinus=="-" select ((GenreFocusUnit)x).Value);
            c.RequireLocations = new List<Zalsabex.Broker.Api.Location>(from x in _list where x.GetType()==typeof(LocationFocusUnit)      && x.PlusMinus=="+" select ((LocationFocusUnit)x).Value);
            c.ExcludeLocations = new List<Zalsabex.Broker.Api.Location>(from x in _list where x.GetType()==typeof(LocationFocusUnit)      && x.PlusMinus=="-" select ((LocationFocusUnit)x).Value);
            // Composer values are read through a cast to PerformerLiteFocusUnit after filtering on
            // the exact ComposerFocusUnit type.
            c.RequireComposers = new List<Zalsabex.Broker.Api.PerformerLite>(from x in _list where x.GetType()==typeof(ComposerFocusUnit)      && x.PlusMinus=="+" select ((PerformerLiteFocusUnit)x).Value);
            c.ExcludeComposers = new List<Zalsabex.Broker.Api.PerformerLite>(from x in _list where x.GetType()==typeof(ComposerFocusUnit)      && x.PlusMinus=="-" select ((PerformerLiteFocusUnit)x).Value);
            c.RequireTags      = new List<Zalsabex.Broker.Api.TagLite>(from x in _list where x.GetType()==typeof(TagFocusUnit)           && x.PlusMinus=="+" select ((TagFocusUnit)x).Value);
            c.ExcludeTags      = new List<Zalsabex.Broker.Api.TagLite>(from x in _list where x.GetType()==typeof(TagFocusUnit)           && x.PlusMinus=="-" select ((TagFocusUnit)x).Value);
            c.FormsMode = _form_mode;
            c.InstrumentationsMode = _instrumentation_mode;
            c.PeriodsMode = _period_mode;
            c.ComposersMode = _composer_mode;
            // GetNoAdd is used here, while the criteria constructor uses Get, for the same
            // single-instance units. Only bounds that have a value are copied, so an empty range
            // leaves both criteria bounds unset.
            var pc = GetNoAdd<PerformanceCountFocusUnit>();
            if (pc.Min.HasValue) c.MinPerformanceCount = pc.Min.Value;
            if (pc.Max.HasValue) c.MaxPerformanceCount = pc.Max.Value;
            var br = GetNoAdd<WorkBansFocusUnit>();
            // Value 0 means no ban condition whatever the sign. A nonzero Value with "+" requires
            // banned works, and with "-" excludes them.
            if (br.Value != 0 && br.PlusMinus=="+") c.RequireIsBanned = true;
            if (br.Value != 0 && br.PlusMinus=="-") c.ExcludeIsBanned = true;
            // The same StringFocusUnit variable is reused for the five text filters. Each is
            // copied only when not IsEmpty, otherwise the criteria property stays at its default.
            StringFocusUnit f = GetNoAdd<WorkTitleFilterFocusUnit>();
            if (!f.IsEmpty) c.WorkTitleTextFilter = f.Value;
            f = GetNoAdd<WorkComposerFilterFocusUnit>();
            if (!f.IsEmpty) c.WorkComposerTextFilter = f.Value;
            f = GetNoAdd<WorkPeriodFilterFocusUnit>();
            if (!f.IsEmpty) c.WorkPeriodTextFilter = f.Value;
            f = GetNoAdd<WorkFormFilterFocusUnit>();
            if (!f.IsEmpty) c.WorkFormTextFilter = f.Value;
            f = GetNoAdd<WorkInstrumentationFilterFocusUnit>();
            if (!f.IsEmpty) c.WorkInstrumentationTextFilter = f.Value;
            return c;
        }

        /// <summary>
        /// Boolean switches copied into RequireIsFavorite and RequireHasClassicalComposer.
        /// </summary>
        public bool property_favorites { get { return _favorites; } set { _favorites = value; ; n(); } }
        public bool property_classical { get { return _classical; } set { _classical = value; ; n(); } }

        /// <summary>
        /// Exposes the ban unit as an IntFocusUnit. The UI sets Value and PlusMinus on it directly.
        /// </summary>
        public IntFocusUnit property_bans { get { return GetNoAdd<WorkBansFocusUnit>(); } }

        public IntRangeFocusUnit property_performance_count
        {
            get { return GetNoAdd<PerformanceCountFocusUnit>(); }
        }
        /// <summary>
        /// Each count includes both required and excluded units of exactly that type.
        /// </summary>
        public int property_form_count      { get { return _list.Where(x=>x.GetType() == typeof(FormFocusUnit)).Count(); } }
        public int property_instrumentation_count { get { return _list.Where(x=>x.GetType() == typeof(InstrumentationFocusUnit)).Count(); } }
        public int property_period_count    { get { return _list.Where(x=>x.GetType() == typeof(PeriodFocusUnit)).Count(); } }
        public int property_genre_count     { get { return _list.Where(x=>x.GetType() == typeof(GenreFocusUnit)).Count(); } }
        public int property_tag_count       { get { return _list.Where(x=>x.GetType() == typeof(TagFocusUnit)).Count(); } }
        public int property_composer_count  { get { return _list.Where(x=>x.GetType() == typeof(ComposerFocusUnit)).Count(); } }
        public int property_location_count  { get { return _list.Where(x=>x.GetType() == typeof(LocationFocusUnit)).Count(); } }
        /// <summary>
        /// Clearing removes required and excluded units of that exact type alike, then calls
        /// OnChanged.
        /// </summary>
        public void method_clear_forms()  { this._list.RemoveAll(x=>x.GetType() == typeof(FormFocusUnit)); OnChanged(); }
        public void method_clear_instrumentations()  { this._list.RemoveAll(x=>x.GetType() == typeof(InstrumentationFocusUnit)); OnChanged(); }
        public void method_clear_periods()  { this._list.RemoveAll(x=>x.GetType() == typeof(PeriodFocusUnit)); OnChanged(); }
        public void method_clear_genres() { this._list.RemoveAll(x=>x.GetType() == typeof(GenreFocusUnit)); OnChanged(); }
        public void method_clear_tags() { this._list.RemoveAll(x=>x.GetType() == typeof(TagFocusUnit)); OnChanged(); }
        public void method_clear_composers() { this._list.RemoveAll(x=>x.GetType() == typeof(ComposerFocusUnit)); OnChanged(); }
        public void method_clear_locations() { this._list.RemoveAll(x=>x.GetType() == typeof(LocationFocusUnit)); OnChanged(); }
        /// <summary>
        /// The add methods set no PlusMinus, so the new unit keeps whatever sign its type starts
        /// with. ToQueryCriteria only picks up "+" or "-".
        /// </summary>
        public void method_add_form(string s) { Add(new FormFocusUnit { Parent = this, Value = s }); }
        public void method_add_instrumentation(string s) { Add(new InstrumentationFocusUnit { Parent = this, Value = s }); }
        public void method_add_period(string s) { Add(new PeriodFocusUnit { Parent = this, Value = s }); }
        public void method_add_tag(Zalsabex.Broker.Api.TagLite s) { Add(new TagFocusUnit(s) { Parent = this }); }
        public void method_add_genre(string s) { Add(new GenreFocusUnit { Parent = this, Value = s }); }
        /// <summary>
        /// Removal matches with is, so subclasses of the unit type also match. Values are compared
        /// with ==, which for the broker API types is reference equality unless they overload the
        /// operator.
        /// </summary>
        public void method_remove_form(string s)  { RemoveIf(fu=>fu is FormFocusUnit && ((FormFocusUnit)fu).Value==s); }
        public void method_remove_instrumentation(string s)  { RemoveIf(fu=>fu is InstrumentationFocusUnit && ((InstrumentationFocusUnit)fu).Value==s); }
        public void method_remove_period(string s)  { RemoveIf(fu=>fu is PeriodFocusUnit && ((PeriodFocusUnit)fu).Value==s); }
        public void method_remove_genre(string s) { RemoveIf(fu=>fu is GenreFocusUnit && ((GenreFocusUnit)fu).Value==s); }
        public void method_remove_tag(Zalsabex.Broker.Api.TagLite s) { RemoveIf(fu=>fu is TagFocusUnit && ((TagFocusUnit)fu).Value==s); }
        public void method_add_composer(Zalsabex.Broker.Api.PerformerLite s) { Add(new ComposerFocusUnit(s) { Parent = this }); }
        public void method_add_location(Zalsabex.Broker.Api.Location s) { Add(new LocationFocusUnit(s) { Parent = this }); }
        public void method_remove_composer(Zalsabex.Broker.Api.PerformerLite s) { RemoveIf(fu=>fu is ComposerFocusUnit && ((ComposerFocusUnit)fu).Value==s); }
        public void method_remove_location(Zalsabex.Broker.Api.Location s) { RemoveIf(fu=>fu is LocationFocusUnit && ((LocationFocusUnit)fu).Value==s); }
        /// <summary>
        /// Each match-mode setter calls OnChanged. Only forms, instrumentations, periods and
        /// composers have a mode.
        /// </summary>
        public Zalsabex.Broker.Api.CriteriaMode property_form_mode { get { return _form_mode; } set { _form_mode = value; OnChanged(); } }
        public Zalsabex.Broker.Api.CriteriaMode property_instrumentation_mode { get { return _instrumentation_mode; } set { _instrumentation_mode = value; OnChanged(); } }
        public Zalsabex.Broker.Api.CriteriaMode property_period_mode { get { return _period_mode; } set { _period_mode = value; OnChanged(); } }
        public Zalsabex.Broker.Api.CriteriaMode property_composer_mode { get { return _composer_mode; } set { _composer_mode = value; OnChanged(); } }
        /// <summary>
        /// Returns the first unit of that kind whose Value equals val under ==, or null when none
        /// matches.
        /// </summary>
        public LocationFocusUnit constmethod_get_location(Zalsabex.Broker.Api.Location val) { return (LocationFocusUnit)_list.Where(x=>x is LocationFocusUnit && ((LocationFocusUnit)x).Value == val).FirstOrDefault(); }
        public ComposerFocusUnit constmethod_get_composer(Zalsabex.Broker.Api.PerformerLite val) { return (ComposerFocusUnit)_list.Where(x=>x is ComposerFocusUnit && ((ComposerFocusUnit)x).Value == val).FirstOrDefault(); }
        public FormFocusUnit constmethod_get_form(string val) { return (FormFocusUnit)_list.Where(x=>x is FormFocusUnit && ((FormFocusUnit)x).Value == val).FirstOrDefault(); }
        public InstrumentationFocusUnit constmethod_get_instrumentation(string val) { return (InstrumentationFocusUnit)_list.Where(x=>x is InstrumentationFocusUnit && ((InstrumentationFocusUnit)x).Value == val).FirstOrDefault(); }
        public PeriodFocusUnit constmethod_get_period(string val) { return (PeriodFocusUnit)_list.Where(x=>x is PeriodFocusUnit && ((PeriodFocusUnit)x).Value == val).FirstOrDefault(); }
        public TagFocusUnit constmethod_get_tag(Zalsabex.Broker.Api.TagLite val) { return (TagFocusUnit)_list.Where(x=>x is TagFocusUnit && ((TagFocusUnit)x).Value == val).FirstOrDefault(); }
        public GenreFocusUnit constmethod_get_genre(string val) { return (GenreFocusUnit)_list.Where(x=>x is GenreFocusUnit && ((GenreFocusUnit)x).Value == val).FirstOrDefault(); }

        /// <summary>
        /// The direction is exposed as its enum name, such as "Ascending". The setter parses with
        /// Enum.Parse, case-sensitive, so an unknown name throws ArgumentException before the field
        /// changes or n() is called.
        /// </summary>
        public string property_direction              { get { return _direction.ToString(); } set { _direction = (Zalsabex.Broker.Api.OrderingDirection)Enum.Parse(typeof(Zalsabex.Broker.Api.OrderingDirection), value); n(); } }
        public bool   property_order_by_last_name     { get { return _lastnamesort; } set { _lastnamesort = value; n(); } }
        public bool   property_order_composers_by_last_name     { get { return _composerlastnamesort; } set { _composerlastnamesort = value; n(); } }
        public Zalsabex.Broker.Api.AlbumDatePreference property_date_order_mode { get { return _datesort; } set { _datesort = value; n(); } }
        /// <summary>
        /// Parsed the same way as property_direction. Choosing any order other than CatalogNumber
        /// keeps _numberingsystem, which is still sent with the criteria.
        /// </summary>
        public string property_order                  { get { return _order.ToString(); } set { _order= (Zalsabex.Broker.Api.WorkOrdering)Enum.Parse(typeof(Zalsabex.Broker.Api.WorkOrdering), value); n(); } }
        /// <summary>
        /// Setting a numbering system also switches the ordering to CatalogNumber. Setting
        /// property_order afterwards can move the ordering away again while _numberingsystem is
        /// kept.
        /// </summary>
        public string property_numbering_system                 { get { return _numberingsystem; } set { _order =  Zalsabex.Broker.Api.WorkOrdering.CatalogNumber; _numberingsystem = value; n(); } }
        /// <summary>
        /// The five text-filter properties read and write the Value of their single unit through
        /// GetNoAdd. An empty value is dropped by the IsEmpty check in ToQueryCriteria.
        /// </summary>
        public string property_work_title_filter      { get { return GetNoAdd<WorkTitleFilterFocusUnit>().Value; } set { GetNoAdd<WorkTitleFilterFocusUnit>().Value = value; n(); } }
        public string property_work_composer_filter   { get { return GetNoAdd<WorkComposerFilterFocusUnit>().Value; } set { GetNoAdd<WorkComposerFilterFocusUnit>().Value = value; n(); } }
        public string property_work_period_filter     { get { return GetNoAdd<WorkPeriodFilterFocusUnit>().Value; } set { GetNoAdd<WorkPeriodFilterFocusUnit>().Value = value; n(); } }
        public string property_work_form_filter       { get { return GetNoAdd<WorkFormFilterFocusUnit>().Value; } set { GetNoAdd<WorkFormFilterFocusUnit>().Value = value; n(); } }
        public string property_work_instrumentation_filter { get { return GetNoAdd<WorkInstrumentationFilterFocusUnit>().Value; } set { GetNoAdd<WorkInstrumentationFilterFocusUnit>().Value = value; n(); } }
        /// <summary>
        /// Exposes the explicit interface member to the UI, so an unknown ordering throws here too.
        /// </summary>
        public string property_jump_type { get { return ((IJumpTo)this).JumpType; } }
        
        /// <summary>
        /// Tells the jump control which kind of key to expect for the current ordering: "date",
        /// "string" or "number". CompositionDate maps to "date", but Period maps to "string". Any
        /// ordering not listed here throws, so a new WorkOrdering value needs a case added.
        /// </summary>
        string IJumpTo.JumpType
        {
            get
            {
                switch (_order)
                {
                    case Zalsabex.Broker.Api.WorkOrdering.CompositionDate:     return "date";
                    case Zalsabex.Broker.Api.WorkOrdering.Title:               return "string";
                    case Zalsabex.Broker.Api.WorkOrdering.Form:                return "string";
                    case Zalsabex.Broker.Api.WorkOrdering.Composer:            return "string";
                    case Zalsabex.Broker.Api.WorkOrdering.Period:              return "string";
                    case Zalsabex.Broker.Api.WorkOrdering.CatalogNumber:       return "string";
                    case Zalsabex.Broker.Api.WorkOrdering.PerformanceCount:    return "number";
                    // The exception message includes the unrecognized ordering's name.
                    default: throw new Exception("unknown order: "+_order);
                }
            }
        }        
    }
}
