/*
 * Builds analytics events from property dictionaries and hands them to the shared Zalsabex event
 * manager. The method_* helpers wrap ints, doubles, strings, string lists, bools and dates into
 * property values. Two timing reports read a stopwatch held on the root, add its elapsed
 * milliseconds and clear it, so a repeat call returns early unless the root is given a new
 * stopwatch. Share-link props stored beforehand are merged into the share-link report and then
 * dropped. A debug-mode flag subscribes to the manager's debug-log changes and raises Changed, so
 * watchers can reread the debug text.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Zendazo.Runtime;
using System.Linq;

namespace Eldelin.Client.Models
{
    
    public class Analytics
    {
        private readonly RootBase _root;
        private bool _is_debug_mode = false;
        /// <summary>
        /// Extra props for the next share-link ready report; that report merges them in and then
        /// clears this field. Null means there are none.
        /// </summary>
        private Dictionary<string,object> _sharelink_analytics_props;
    
        public Analytics(RootBase root)
        {            
            _root = root;
        }
        
        /// <summary>
        /// Null values are left out of the event, so a key mapped to null is simply absent rather
        /// than sent as null.
        /// </summary>
        public void method_report(string type, IDictionary<string,object> props)
        {
            Zalsabex.Analytics.Event e = new Zalsabex.Analytics.Event { Type = type };
            foreach (var p in props)
            {
                if (p.Value != null)
                {
                    // A cast from object is only a runtime type check, so a raw int or string here
                    // throws InvalidCastException; values must already be PropertyValue, as the
                    // method_* helpers return.
                    e.Properties[p.Key] = (Zalsabex.Analytics.PropertyValue)p.Value;
                }
            }
            Zalsabex.Analytics.EventManager.Instance.Report(e);
        }

        public void method_report(string type)
        {
            method_report(type, new Dictionary<string,object>());
        }

        public void method_report_startup_time(IDictionary<string,object> props)
        {
            if (_root.AppUptimeStopwatch == null)
            {
                return;
            }

            // Copying keeps the caller's dictionary unchanged.
            var props2 = new Dictionary<string,object>(props);
            // ElapsedMilliseconds is a long, and only values up to int.MaxValue (about 24.8 days)
            // fit in the int cast.
            props2["elapsed_milliseconds"] = method_int((int)_root.AppUptimeStopwatch.ElapsedMilliseconds);
            // Clearing the stopwatch makes this event fire at most once per stopwatch.
            _root.AppUptimeStopwatch = null;
            method_report("ui.first_page_ready", props2);
        }
        
        public void SetShareLinkAnalyticsProps(Dictionary<string,object> props)
        {
            _sharelink_analytics_props = props;
        }

        public void method_report_sharelink_ready(IDictionary<string,object> props)
        {
            if (_root.ShareLinkReadyStopwatch == null)
            {
                return;
            }
            // Merge order decides which value wins: caller props first, then stored share-link
            // props overwrite equal keys, then elapsed_milliseconds overwrites both. If both
            // dictionaries have "source", the share-link value is sent.
            var props2 = new Dictionary<string,object>(props);
            if(_sharelink_analytics_props != null)
            {
                foreach (var sharelink_props in _sharelink_analytics_props)
                {
                    props2[sharelink_props.Key] = sharelink_props.Value;
                }
            }
            props2["elapsed_milliseconds"] = method_int((int)_root.ShareLinkReadyStopwatch.ElapsedMilliseconds);
            _sharelink_analytics_props = null;
            _root.ShareLinkReadyStopwatch = null;
            method_report("ui.link_sharing.object_opened", props2);
        }

        public Zalsabex.Analytics.PropertyValue method_int(int x)
        {
            return new Zalsabex.Analytics.PropertyValue(x);
        }

        public Zalsabex.Analytics.PropertyValue method_float(double x)
        {
            return new Zalsabex.Analytics.PropertyValue(x);
        }

        public Zalsabex.Analytics.PropertyValue method_string()
        {
            return new Zalsabex.Analytics.PropertyValue((string)null);
        }

        /// <summary>
        /// A null argument gives the same null string value as the parameterless overload.
        /// </summary>
        public Zalsabex.Analytics.PropertyValue method_string(object x)
        {
            return new Zalsabex.Analytics.PropertyValue(x?.ToString());
        }

        /// <summary>
        /// A string sequence maps each element through ToString, and a BrooList turns strings and
        /// other items into strings, keeping nulls as null. Null or any other type yields an empty
        /// list.
        /// </summary>
        public Zalsabex.Analytics.PropertyValue method_string_array(object x)
        {
            if (x is IEnumerable<string>)
            {
                IEnumerable<string> y;
                if (x == null)
                {
                    y = new string[]{};
                }
                else
                {
                    y = ((IEnumerable<string>)x).Select(s => s?.ToString());
                }

                return new Zalsabex.Analytics.PropertyValue(y);
            }
            else if (x is BrooList)
            {
                var t = new List<string>();
                foreach (var y in (BrooList)x)
                {
                    if (y is string)
                    {
                        t.Add((string)y);
                    }
                    else
                    {
                        t.Add(y?.ToString());
                    }
                }

                return new Zalsabex.Analytics.PropertyValue((IEnumerable<string>)t);
            }

            return new Zalsabex.Analytics.PropertyValue((IEnumerable<string>)new string[]{});
        }

        public Zalsabex.Analytics.PropertyValue method_bool(bool x)
        {
            return new Zalsabex.Analytics.PropertyValue(x);
        }

        /// <summary>
        /// DateTime.Parse uses the current culture and throws on null or unparseable text. A result
        /// without an explicit offset is taken as local time before the conversion to UTC.
        /// </summary>
        public Zalsabex.Analytics.PropertyValue method_datetime_str(string x)
        {
            return new Zalsabex.Analytics.PropertyValue(DateTime.Parse(x).ToUniversalTime());
        }

        /// <summary>
        /// A value of kind Utc is returned unchanged, while Local and Unspecified values are
        /// shifted from local time.
        /// </summary>
        public Zalsabex.Analytics.PropertyValue method_datetime(DateTime x)
        {
            return new Zalsabex.Analytics.PropertyValue(x.ToUniversalTime());
        }

        public bool property_is_debug_mode
        {
            get
            {
                return this._is_debug_mode;
            }
            set
            {
                // Returning on an unchanged value keeps the handler from being added twice or
                // removed when absent, and avoids a needless Changed.
                if (value == this._is_debug_mode)
                {
                    // No change.
                    return;
                }

                this._is_debug_mode = value;
                if (this._is_debug_mode)
                {
                    Base.Log.WriteInfo("[ae] enabled debug mode");
                    Zalsabex.Analytics.EventManager.Instance.DebugLogChanged += ev_debug_log_changed;
                }
                else
                {
                    Base.Log.WriteInfo("[ae] disabled debug mode");
                    Zalsabex.Analytics.EventManager.Instance.DebugLogChanged -= ev_debug_log_changed;
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Each debug-log update is passed on as Changed, so listeners reread property_debug_text.
        /// </summary>
        private void ev_debug_log_changed(Zalsabex.Analytics.EventManager mgr)
        {
            this.OnChanged();
        }

        public string property_debug_text
        {
            get 
            {
                // The text is rebuilt from the manager on every read, with entries joined by
                // newlines.
                return String.Join("\n", Zalsabex.Analytics.EventManager.Instance.GetDebugLog(50));
            }
        }

        public event Action<Analytics> Changed;

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this);
            }
        }
    }
}
