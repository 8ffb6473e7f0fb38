/*
 * Holds a list of FocusUnit filters for a browser and exposes it as an observable, enumerable data
 * source, and HistoryFocus turns those units into and out of a HistoryQueryCriteria for the
 * broker. Units are looked up by type, and some also by a "+" or "-" PlusMinus sign. Get inserts a
 * missing unit and raises Changed, while GetNoAdd hands back a fresh detached unit without
 * touching the list. Add, Remove and RemoveIf raise Changed for list edits, and n forwards
 * property edits to RootBase.Instance.NotifyChanged. Bookmarks round-trip through broker
 * serialization, Base64 text and a JSON map, rebuilding a HistoryFocus from the decoded criteria.
 */
using Zalsabex.Broker.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client.Models
{
    public abstract class BrowserFocus : IDataSource, IEnumerable
    {
        /// <summary>
        /// Units are kept in insertion order, and each single-unit lookup returns the first match
        /// of its type.
        /// </summary>
        protected List<FocusUnit> _list = new List<FocusUnit>();
        public event DataSourceChangedDelegate Changed;
        public  BrowserFocus()
        {
        }
        /// <summary>
        /// Discards every unit and empties the list without raising Changed.
        /// </summary>
        public virtual void Discard()
        {
            foreach (var fu in _list) fu.Discard();
            _list.Clear();
        }
        /// <summary>
        /// Returns the first unit of type T with this sign. If there is none, a new unit with
        /// Parent and PlusMinus set is returned, but it is not added to the list and Changed is not
        /// raised.
        /// </summary>
        protected T GetNoAdd<T>(string plusminus) where T : FocusUnit, new()
        {
            foreach (var fu in _list)
            { if (fu is T && fu.PlusMinus == plusminus)return (T)fu; }
            var ret = new T();
            ret.Parent = this;
            ret.PlusMinus = plusminus;
            return ret;
        }
        /// <summary>
        /// Works like the signed overload but ignores PlusMinus, so a "+" or a "-" unit of type T
        /// may be returned.
        /// </summary>
        protected T GetNoAdd<T>() where T : FocusUnit, new()
        {
            foreach (var fu in _list)
            { if (fu is T) return (T)fu; }
            var ret = new T();
            ret.Parent = this;
            return ret;
        }
        /// <summary>
        /// Returns the first unit of type T, or creates, appends and announces one when absent, so
        /// repeated calls share a single unit.
        /// </summary>
        protected T Get<T>() where T : FocusUnit, new()
        {
            foreach (var fu in _list)
            { if (fu is T) return (T)fu; }
            T ret = new T();
            ret.Parent = this;
            _list.Add(ret);
            OnChanged();
            return ret;
        }
        public bool Contains(FocusUnit fu)
        {
            return _list.Contains(fu);
        }
        /// <summary>
        /// The index only advances when nothing is removed, because RemoveAt shifts the next unit
        /// into slot i. Changed is raised once at the end, even if no unit matched.
        /// </summary>
        public void RemoveIf(Func<FocusUnit, bool> predicate)
        {
            int i = 0;
            while (i < _list.Count)
            {
                var fu = _list[i];
                if (predicate(fu))
                {
                    _list.RemoveAt(i);
                    fu.Discard();
                }
                else i++;
            }
            OnChanged();
        }
        /// <summary>
        /// The unit is cleared and discarded even if it was not in the list, and Changed is raised
        /// either way.
        /// </summary>
        public void Remove(FocusUnit fu)
        {
            _list.Remove(fu);
            fu.Clear();
            fu.Discard();
            OnChanged();
        }
        public void Add(FocusUnit fu)
        {
            // Duplicates are ignored without raising Changed.
            if (_list.Contains(fu)) return;
            _list.Add(fu);
            OnChanged();
        }
        /// <summary>
        /// Reports a property edit to the root, whereas OnChanged signals list edits to Changed
        /// subscribers.
        /// </summary>
        protected void n()
        {
            RootBase.Instance.NotifyChanged(this);
        }
        /// <summary>
        /// Called by an [Observable] property's setter with the property's name.
        /// </summary>
        protected void signal(string name)
        {
            n();
        }

        object IDataSource.this[int idx] { get { return _list[idx]; } }
        public int Count { get { return _list.Count; } }
        IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }


        /// <summary>
        /// The sign is dropped first, then some exact counts get names: -7 gives "week", 365 gives
        /// "year", and 10 gives "10 days".
        /// </summary>
        public static string ToDays(int d)
        {
            d = Math.Abs(d);
            if (d == 1) return "day";
            if (d == 7) return "week";
            if (d == 31) return "month";
            if (d == 92) return "3 months";
            if (d == 183) return "6 months";
            if (d == 365) return "year";
            return d + " days";
        }

        protected void OnChanged()
        {
            if (Changed != null) Changed(this);
        }
    }

    /// <summary>
    /// A focus over play history; its ordering and direction fields are carried straight into the
    /// criteria's Ordering.
    /// </summary>
    public class HistoryFocus : BrowserFocus, IJumpTo
    {
        HistoryOrdering _order;
        OrderingDirection _direction = OrderingDirection.Descending;

        public HistoryFocus()
        {


        }
        /// <summary>
        /// Rebuilds units from the criteria. The play-date unit is created on demand for a min, max
        /// or inverted range, and the text unit only for a non-null filter.
        /// </summary>
        public HistoryFocus(HistoryQueryCriteria c)
        {
            _direction = OrderingDirection.Descending;
            if (c.MinPlayDate.HasValue)
                this.Get<PlayDateTimeFocusUnit>().Min = c.MinPlayDate.ToNullDate();
            if (c.MaxPlayDate.HasValue)
                this.Get<PlayDateTimeFocusUnit>().Max = c.MaxPlayDate.ToNullDate();
            // A "-" sign on the date unit means the range is excluded rather than required, and
            // ToQueryCriteria maps it back to InvertPlayDateRange.
            if (c.InvertPlayDateRange) this.Get<PlayDateTimeFocusUnit>().PlusMinus = "-";
            GetNoAdd<HistoryTrackFocusUnit>("+").Add(c.RequireTracks);
            GetNoAdd<HistoryTrackFocusUnit>("-").Add(c.ExcludeTracks);
            GetNoAdd<HistoryAlbumFocusUnit>("+").Add(c.RequireAlbums);
            GetNoAdd<HistoryAlbumFocusUnit>("-").Add(c.ExcludeAlbums);
            GetNoAdd<HistoryPerformerFocusUnit>("+").Add(c.RequireMainPerformers);
            GetNoAdd<HistoryPerformerFocusUnit>("-").Add(c.ExcludeMainPerformers);
            if (c.TextFilter != null)
                this.Get<FilterFocusUnit>().Value = c.TextFilter;
            _order = c.Ordering.Ordering;
            _direction = c.Ordering.Direction;
        }

        /// <summary>
        /// Serializes the criteria through the broker asynchronously. cb receives a JSON map with
        /// type "history" and the Base64 bytes under "focusdata", or null if serialization fails.
        /// </summary>
        public void method_save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
        {
            var bm = new Base.JDictionary();
            bm["type"] = "history";
            RootBase.Instance.Broker.Library.SerializeHistoryQuery(this.ToQueryCriteria(), res =>
            {
                if (res.IsSuccess)
                {
                    bm["focusdata"] = Convert.ToBase64String(res.Value);
                    cb(BrooJSON.Convert(bm));
                }
                else cb(null);
            });
        }
        /// <summary>
        /// Reverses method_save_for_bookmark: it reads the Base64 "focusdata" entry, has the broker
        /// deserialize it, and passes a new HistoryFocus, or null on failure, to cb.
        /// </summary>
        public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap d, Action<HistoryFocus> cb)
        {
            RootBase.Instance.Broker.Library.DeserializeHistoryQuery(
                System.Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
                res =>
                {
                    cb(res.IsSuccess ? new HistoryFocus(res.Value) : null);
                    
                });
        }
        /// <summary>
        /// Builds criteria from the current units and settings, and also stamps the current UI
        /// language and language preferences.
        /// </summary>
        public HistoryQueryCriteria ToQueryCriteria()
        {
            var c = new HistoryQueryCriteria();
            var pdt_unit = this.GetNoAdd<PlayDateTimeFocusUnit>();
            // Dates become UTC midnight, and the max is pushed to the last second of its day, so a
            // max of day D covers up to D 23:59:59 inclusive.
            if (pdt_unit.Min != null) c.MinPlayDate = new DateTime(pdt_unit.Min.Year, pdt_unit.Min.Month, pdt_unit.Min.Day, 0,0,0, DateTimeKind.Utc);
            if (pdt_unit.Max != null) c.MaxPlayDate = new DateTime(pdt_unit.Max.Year, pdt_unit.Max.Month, pdt_unit.Max.Day,0,0,0, DateTimeKind.Utc).AddDays(1).AddSeconds(-1);
            if (pdt_unit.PlusMinus == "-") c.InvertPlayDateRange = true;
            // Matching uses the exact type and sign: every "+" track unit adds its values to
            // RequireTracks and every "-" unit to ExcludeTracks. The same pattern follows for
            // albums and performers.
            c.RequireTracks = _list.Where(x => x.GetType() == typeof(HistoryTrackFocusUnit) && x.PlusMinus == "+").SelectMany(x => ((HistoryTrackFocusUnit)x).GetAll()).ToList();
            c.ExcludeTracks = _list.Where(x => x.GetType() == typeof(HistoryTrackFocusUnit) && x.PlusMinus == "-").SelectMany(x => ((HistoryTrackFocusUnit)x).GetAll()).ToList();
            c.RequireAlbums = _list.Where(x => x.GetType() == typeof(HistoryAlbumFocusUnit) && x.PlusMinus == "+").SelectMany(x => ((HistoryAlbumFocusUnit)x).GetAll()).ToList();
            c.ExcludeAlbums = _list.Where(x => x.GetType() == typeof(HistoryAlbumFocusUnit) && x.PlusMinus == "-").SelectMany(x => ((HistoryAlbumFocusUnit)x).GetAll()).ToList();
            c.RequireMainPerformers = _list.Where(x => x.GetType() == typeof(HistoryPerformerFocusUnit) && x.PlusMinus == "+").SelectMany(x => ((HistoryPerformerFocusUnit)x).GetAll()).ToList();
            c.ExcludeMainPerformers = _list.Where(x => x.GetType() == typeof(HistoryPerformerFocusUnit) && x.PlusMinus == "-").SelectMany(x => ((HistoryPerformerFocusUnit)x).GetAll()).ToList();
            var txt_unit = this.GetNoAdd<FilterFocusUnit>();
            // An empty filter unit leaves TextFilter unset.
            if (!txt_unit.IsEmpty)
                c.TextFilter = txt_unit.Value;
            c.Ordering.Ordering = _order;
            c.Ordering.Direction = _direction;
            
            c.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
            c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            return c;
        }
        #region Convert
        /// <summary>
        /// Copies by round-tripping through ToQueryCriteria, so only what the criteria carry
        /// survives in the copy.
        /// </summary>
        public object method_clone()
        {
            return new HistoryFocus(this.ToQueryCriteria());
        }

        #endregion
        #region property
        /// <summary>
        /// These getters use GetNoAdd, so when a unit is absent each call returns a fresh detached
        /// unit.
        /// </summary>
        public PlayDateTimeFocusUnit property_play_datetime
        {
            get
            {
                return GetNoAdd<PlayDateTimeFocusUnit>();
            }
        }
        public HistoryTrackFocusUnit property_tracks
        {
            get
            {
                return GetNoAdd<HistoryTrackFocusUnit>();
            }
        }
        public HistoryAlbumFocusUnit property_albums
        {
            get
            {
                return GetNoAdd<HistoryAlbumFocusUnit>();
            }
        }
        public HistoryPerformerFocusUnit property_performers
        {
            get
            {
                return GetNoAdd<HistoryPerformerFocusUnit>();
            }
        }
        public string property_text_filter
        {
            get { return GetNoAdd<FilterFocusUnit>().Value; }
            // The value is written to whatever unit GetNoAdd returns, and then the root is
            // notified.
            set { GetNoAdd<FilterFocusUnit>().Value = value; n(); }
        }
        public HistoryOrdering property_order
        {
            get { return _order; }
            set { _order = value; n(); }
        }
        public OrderingDirection property_direction
        {
            get { return _direction; }
            set { _direction = value; n(); }
        }
        public string property_jump_type
        {
            get { return ((IJumpTo)this).JumpType; }
        }
        #endregion
        /// <summary>
        /// Only DatePlayed ordering maps to a jump type ("date"); any other ordering throws.
        /// </summary>
        string IJumpTo.JumpType
        {
            get
            {
                switch (_order)
                {
                    case HistoryOrdering.DatePlayed: return "date";

                    default: throw new Exception("unknown order: " + _order);
                }
            }
        }
    }


}
