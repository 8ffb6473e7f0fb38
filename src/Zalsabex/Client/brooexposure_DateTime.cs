/*
 * Exposes DateTime fields, comparisons, arithmetic and string forms to scripts as extension
 * members on DateTime. Each method takes the date value and returns a new value, because DateTime
 * is immutable.
 */
using System;
using Zendazo;
using QuameRio;
using Zendazo.Runtime;

namespace Zalsabex.Client
{
    [Extension(typeof(DateTime))]
    public static class brooexposure_DateTime {
		public static int property_get_year(System.DateTime o)
		{
			return o.Year;
		}
		
		public static int property_get_month(System.DateTime o)
		{
			return o.Month;
		}
		
		public static int property_get_day(System.DateTime o)
		{
			return o.Day;
		}
		
		public static int property_get_day_of_week(System.DateTime o)
		{
			// The DayOfWeek enum is cast, so Sunday is 0 and Saturday is 6.
			return (int)o.DayOfWeek;
		}
		
		public static int property_get_hour(System.DateTime t)
		{
			return t.Hour;
		}
		
		public static int property_get_minute(System.DateTime t)
		{
			return t.Minute;
		}
		
		public static int property_get_second(System.DateTime t)
		{
			return t.Second;
		}
		
		public static int property_get_days_ago(System.DateTime o)
		{
			// Whole days are truncated toward zero, so 1.9 days gives 1. A date in the future
			// gives zero or a negative count.
			return (int)Math.Truncate((DateTime.Now - o).TotalDays);
		}
		
		public static string property_get_time_as_string(System.DateTime o)
		{
			// The hour is not padded but minutes and seconds are, so the output looks like
			// "7:05:09".
			return o.Hour + ":" + o.Minute.ToString("00") + ":" + o.Second.ToString("00");
		}
		
		// we don't support long in Broo, so we have to limit to about 250,000 years
		public static double property_get_total_seconds(System.DateTime o)
		{
			// Ticks are 100 ns units, 10,000,000 per second. The division is done on long
			// integers, so fractions are dropped before the result becomes a double. Example:
			// 15,000,000 ticks gives 1.
			return o.Ticks / 10000000L;
		}
		
		// we don't support long in Broo, so we have to limit to about 250,000 years
		public static double property_get_total_milliseconds(System.DateTime o)
		{
			return o.Ticks / 10000L;
		}
		
		
        
        /// <summary>
        /// A null other makes all three comparisons return false, so a date is never before, after
        /// or equal to nothing.
        /// </summary>
        public static bool constmethod_is_before(System.DateTime self, DateTime? other)
        {
            if (!other.HasValue) return false;
            return self.CompareTo(other.Value) < 0;
        }
        
        public static bool constmethod_is_after(System.DateTime self, DateTime? other)
        {
            if (!other.HasValue) return false;
            return self.CompareTo(other.Value) > 0;
        }
        
        public static bool constmethod_is_equal(System.DateTime self, DateTime? other)
        {
            if (!other.HasValue) return false;
            return self.CompareTo(other.Value) == 0;
        }
        
        /// <summary>
        /// The format is handed straight to DateTime.ToString, so it uses .NET format strings and
        /// the current culture.
        /// </summary>
        public static string constmethod_tostring_cs(System.DateTime self, string fmt)
        {
            return self.ToString(fmt);
        }
        
        /// <summary>
        /// Returns the raw tick count as digits, not readable date text.
        /// </summary>
        public static string constmethod_to_string(System.DateTime self)
        {
            return self.Ticks.ToString();
        }
        
        public static System.DateTime constmethod_add_seconds(System.DateTime self, int seconds)
        {
            return self.AddSeconds(seconds);
        }
        
        public static System.DateTime constmethod_add_minutes(System.DateTime self, int minutes)
        {
            return self.AddMinutes(minutes);
        }
        
        public static System.DateTime constmethod_add_hours(System.DateTime self, int hours)
        {
            return self.AddHours(hours);
        }
        
        public static System.DateTime constmethod_add_days(System.DateTime self, int days)
        {
            return self.AddDays(days);
        }
        
        /// <summary>
        /// The "o" round-trip format keeps full precision and any time zone kind.
        /// </summary>
        public static string constmethod_to_iso_string(System.DateTime self)
        {
            return self.ToString("o");
        }
    }
}
