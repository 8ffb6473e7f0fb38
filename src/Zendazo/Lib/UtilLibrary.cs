/*
 * Exposes helpers to the Zendazo runtime for logging, clock readings, date parsing, colour
 * blending, integer ranges, URL encoding and wrapping data sources. The members hold no state, and
 * each clock property reads the system clock again on every access. The range helpers are lazy
 * iterators, and the list variant turns one into a ZendazoList of Value items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Base;

using System.Threading;

using Zendazo.Runtime;

namespace Zendazo.Lib
{
    public class UtilLibrary
    {
        /// <summary>
        /// Logs the key and value, then returns the value unchanged so the call can wrap any
        /// expression.
        /// </summary>
        public object constmethod_trace(string key, object o)
        {
            Base.Log.WriteInfo("{0}: {1}", key, o);
            return o;
        }

        public double property_now_ms
        {
            // Integer division of ticks truncates to whole milliseconds since year 1 before the
            // result becomes a double; the seconds properties truncate the same way.
            get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; }
        }

        public double property_now_seconds
        {
            get { return DateTime.Now.Ticks / TimeSpan.TicksPerSecond; }
        }

        public double property_utc_now_ms
        {
            get { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond; }
        }

        public double property_utc_now_seconds
        {
            get { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond; }
        }

        public bool constmethod_is_null(object o)
        {
          return o == null;
        }

        public string constmethod_new_guid()
        {
          return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Multiplies colours channel by channel, with each channel scaled to 0..1. Entries are
        /// skipped if they are null or blank, are not 6 or 8 hex digits after an optional '#', or
        /// fail to parse; six-digit entries get full alpha. For "#808080" and "#FF0000", red is
        /// 128/255*1, which rounds to 128, while green and blue become 0, giving "#800000". An
        /// empty list leaves every factor at 1 and yields "#FFFFFF".
        /// </summary>
        public string constmethod_multiply_colors(ZendazoList colors) {
            double a = 1.0, rr = 1.0, gg = 1.0, bb = 1.0;
            foreach (var v in colors._imp) {
                string? s = v?.GetString()?.Trim();
                if (string.IsNullOrEmpty(s)) continue;
                if (s[0] == '#') s = s.Substring(1);
                if (s.Length == 6) s = "FF" + s;
                if (s.Length == 8) {
                    uint c;
                    try { c = Convert.ToUInt32(s, 16); }
                    catch { continue; }
                    a  *= ((c >> 24) & 0xFF) / 255.0;
                    rr *= ((c >> 16) & 0xFF) / 255.0;
                    gg *= ((c >>  8) & 0xFF) / 255.0;
                    bb *= ( c        & 0xFF) / 255.0;
                }
            }

            // Each product lies in 0..1, so the rounded value fits a byte.
            byte ab = (byte) Math.Round(a  * 255.0);
            byte rb = (byte) Math.Round(rr * 255.0);
            byte gb = (byte) Math.Round(gg * 255.0);
            byte bb2 = (byte) Math.Round(bb * 255.0);

            // A fully opaque result drops the alpha pair and uses the six-digit form.
            if (ab == 0xFF)
                return string.Format(
                    "#{0:X2}{1:X2}{2:X2}",
                    rb, gb, bb2);

            return string.Format(
               "#{0:X2}{1:X2}{2:X2}{3:X2}",
               ab, rb, gb, bb2);
        }

        public DateTime property_now_datetime
        {
            get { return DateTime.Now; }
        }

        public DateTime property_utc_now_datetime
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// Reads the string as a tick count and returns null instead of throwing when the input is
        /// null, blank or unparseable, or the count is outside DateTime's range.
        /// </summary>
        public object constmethod_datetime_from_string(string str)
        {
          if (str == null)
          {
            return null;
          }
          if (str.Trim() == "")
          {
            return null;
          }
          try
          {
            return new DateTime(Int64.Parse(str));
          }
          catch
          {
            return null;
          }
        }

        public void method_sleep(int ms)
        {
          Thread.Sleep(ms);
        }

        public object constmethod_datasource_combine(IDataSource maps)
        {
          return new ZendazoCombinedIDataSources(maps);
        }

        public object constmethod_datasource_with_type(string type, IDataSource items)
        {
          return new ZendazoDataSourceWithType(type, items);
        }

        public object constmethod_datasource_with_type_and_section(string type, string section, IDataSource items)
        {
          return new ZendazoDataSourceWithType(type, section, items);
        }

        public int property_now_month
        {
          get { return DateTime.Now.Month; }
        }

        public int property_now_year
        {
          get { return DateTime.Now.Year; }
        }

        public int property_now_day
        {
          get { return DateTime.Now.Day; }
        }

        public int property_now_day_of_year
        {
          get { return DateTime.Now.DayOfYear; }
        }

        public bool constmethod_is_leap_year(int i)
        {
          return DateTime.IsLeapYear(i);
        }

        /// <summary>
        /// Yields 0 up to i-1; zero or negative i yields nothing.
        /// </summary>
        public IEnumerable<int> constmethod_range(int i)
        {
            if (i > 0) for(int x = 0; x < i;x++)
            {
              yield return x;
            }
        }

        public IEnumerable<int> constmethod_range(int i, int j)
        {
            if (i < j) for(int x = i; x < j;x++)
            {
              yield return x;
            }
        }

        /// <summary>
        /// Steps from i by k while below j, so (1, 7, 2) yields 1, 3, 5; a non-positive step or an
        /// empty span yields nothing.
        /// </summary>
        public IEnumerable<int> constmethod_range(int i, int j, int k)
        {
            if (i < j && k > 0) for(int x = i; x < j;x += k)
            {
              yield return x;
            }
        }

        public ZendazoList constmethod_listofrange(int i)
        {
          // Runs the lazy range so that each int becomes a Value inside a new list.
          return new ZendazoList(constmethod_range(i).Select(x => Value.Make(x)).ToList());
        }

        public string constmethod_url_encode(string s)
        {
          return Uri.EscapeDataString(s);
        }

        /// <summary>
        /// Returns true only for an explicit false; null and true both give false.
        /// </summary>
        public bool is_really_false(bool? o)
        {
          if (o == null) return false;
          if (o is bool)
          {
            var b = (bool) o;
            if (b == false) return true;
          }
          return false;
        }
    }
}
