/*
 * Helpers for scripts: members named with constmethod_ and property_ prefixes give ids, time
 * formatting, date checks and constructors, the current date, and search highlighting. The static
 * classes carry Extension and Expose attributes that attach similar members to NullDate,
 * NullDateTime and Sooid. Most members forward to the date types' own members or to DateTime
 * arithmetic.
 */
using System;
using System.Linq;

using Zendazo;
using QuameRio;
using Zalsabex;

namespace Zalsabex.Client;

/// <summary>
/// Utility methods and properties made available to scripts.
/// </summary>
public class ScriptUtils
{
    #region Boo ScriptUtils methods

    /// <summary>
    /// returns a new unique identifier.
    /// </summary>
    /// <returns></returns>
    public string constmethod_uuid()
    {
        // Guid.ToString() yields the 36-character hyphenated form.
        return Guid.NewGuid().ToString();
    }

    /// <summary>
    /// A null input counts as 0 seconds.
    /// </summary>
    public string constmethod_to_time(int? nulltime)
    {
        int t = 0;
        if (nulltime != null)
        {
            t = nulltime.Value;
        }

        // Seconds are split into days, hours, minutes and seconds by repeated remainder and
        // division. Example: 3725 gives 5 seconds, 2 minutes and 1 hour.
        int seconds = t % 60;
        t -= seconds;
        t /= 60;
        int minutes = t % 60;
        t -= minutes;
        t /= 60; // hours
        int hours = t % 24;
        t -= hours;
        t /= 24; // days
        int days = t;

        // Only the leading unit is unpadded: 3725 gives "1:02:05", 59 gives "0:59", and 90061
        // gives "1:01:01:01".
        string result = ":" + seconds.ToString("00");
        if (days != 0)
        {
            result = days.ToString() + ":" + hours.ToString("00") + ":" + minutes.ToString("00") + result;
        }
        else if (hours != 0)
        {
            result = hours.ToString() + ":" + minutes.ToString("00") + result;
        }
        else
        {
            result = minutes.ToString() + result;
        }

        return result;
    }

    /// <summary>
    /// determining if a string can be converted to a nulldate
    /// </summary>
    /// <param name="s">a string</param>
    /// <returns></returns>
    public bool constmethod_is_valid_nulldate_string(string s)
    {
        // Any exception from parsing or from the DateTime conversion yields false, so a string
        // that parses but cannot become a DateTime is also rejected.
        try
        {
            NullDate.Parse(s).ToDateTime();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// determining if a string can be converted to a nulldatetime
    /// </summary>
    /// <param name="s">a string</param>
    /// <returns></returns>
    public bool constmethod_is_valid_nulldatetime_string(string s)
    {
        try
        {
            NullDateTime.Parse(s).ToDateTime();
            return true;
        }
        catch
        {
            return false;
        }
    }

    #endregion

    public int property_current_year
    {
        // Each access reads RealTime.Now again, so reading year, month and day separately can
        // straddle a date change.
        get { return RealTime.Now.Year; }
    }

    public int property_current_month
    {
        get { return RealTime.Now.Month; }
    }

    public int property_current_day
    {
        get { return RealTime.Now.Day; }
    }

    public NullDate property_nulldate_now
    {
        get { return NullDate.Now; }
    }

    public NullDateTime property_nulldatetime_now
    {
        get { return NullDateTime.Now; }
    }

    public NullDate constmethod_new_nulldate(int y, int m, int d)
    {
        return new NullDate(y, m, d);
    }

    public NullDateTime constmethod_new_nulldatetime(int y, int m, int d, int h, int min, int s)
    {
        return new NullDateTime(y, m, d, h, min, s);
    }

    /// <summary>
    /// A null DateTime gives a null NullDateTime.
    /// </summary>
    public NullDateTime constmethod_new_nulldatetime_from_datetime(DateTime? d)
    {
        if (d != null)
            return new NullDateTime(d.Value);
        return null;
    }
    
    /// <summary>
    /// Escapes the haystack and wraps the first match of the needle in [s:style]...[/]. A null or
    /// whitespace haystack is returned unescaped, and a blank needle yields the escaped haystack
    /// with no markup.
    /// </summary>
    public string constmethod_escape_and_hilight(string needle, string haystack, string style)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(haystack))
                return haystack;
            if( string.IsNullOrWhiteSpace(needle) )
                return TextUtils.Escape( haystack );
            
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            
            // try to normalize all diacritics in haystack away
            try
            {
                // FormD splits accented characters into base letters and combining marks; a
                // normalization failure leaves the haystack as it was.
                haystack = haystack.Normalize(System.Text.NormalizationForm.FormD);
            }
            catch {}            
            
            // escape our delimiters so they can be kept separate for highlighting
            haystack = haystack.Replace("|", "/|");
            
            // The match index and length refer to the haystack with "|" replaced by "/|", so the
            // substrings below are cut from that same string.
            var m = Eldelin.MatchHighlighter.HighlightSearch(needle, haystack);
            // Without a match, the result is the escaped haystack still in its normalized form.
            string result = TextUtils.Escape(haystack.Replace("/|","|"));
            
            if (m != null)
            {
                int index = m.Index;
                if (index > 0)
                    output.Append(TextUtils.Escape( haystack.Substring(0,index) ));
                
                output.Append("[s:" + style + "]");
                output.Append(QuameRio.TextUtils.Escape(m.Value));
                output.Append("[/]");
                
                // Text after the match is added only when something remains after it.
                if (index + m.Length < haystack.Length)
                    output.Append(TextUtils.Escape( haystack.Substring(index+m.Length) ));
                
                result = output.ToString().Replace("/|","|");
            }
            
            return result;
            
        }
        catch(Exception)
        {
            // Logs both inputs, converted from their UTF-8 bytes by ToXxd, and rethrows the
            // original exception.
            Base.Log.WriteWarning("exception in escape_and_highlight, needle: {0}, haystack: {1}", Eldelin.Utils.ToXxd(System.Text.Encoding.UTF8.GetBytes(needle)), Eldelin.Utils.ToXxd(System.Text.Encoding.UTF8.GetBytes(haystack)) );
            throw;
        }
    }

    /// <summary>
    /// Days is the whole-day part of the difference, truncated toward zero: a difference of 1 day
    /// 23 hours gives 1, and a before b gives a negative count.
    /// </summary>
    public double constmethod_days_between_dates(DateTime a, DateTime b)
    {
        return (a - b).Days;
    }
}

[Extension(typeof(NullDate))]
[ExposeProperty("is_empty", "IsEmpty")]
[ExposeProperty("is_valid", "IsValid")]
[ExposeProperty("any_empty", "AnyEmpty")]    
[ExposeConstMethod("add_days", "AddDays")]
public static class brooexposure_NullDate
{
    public static int property_get_year(NullDate o)
    {
        return o.Year;
    }

    public static int property_get_month(NullDate o)
    {
        return o.Month;
    }

    public static int property_get_day(NullDate o)
    {
        return o.Day;
    }
    
    /// <summary>
    /// Packs the date into one number: month 3, day 7 of year Y gives Y*10000 + 307; a null date
    /// gives 0.
    /// </summary>
    public static int property_get_as_int(NullDate o)
    {
        if (o == null)
        {
            return 0;
        }
        return o.Year * 10000 + o.Month * 100 + o.Day;
    }
	
	/// <summary>
	/// Whole days between the date and the local now, truncated toward zero; dates in the future
	/// give negative counts.
	/// </summary>
	public static int property_get_days_ago(NullDate o)
    {
        return (int)Math.Truncate((System.DateTime.Now - o.ToDateTime()).TotalDays);
    }
	

}

[Extension(typeof(NullDateTime))]
[ExposeProperty("is_empty", "IsEmpty")]
[ExposeProperty("is_valid", "IsValid")]
[ExposeProperty("any_empty", "AnyEmpty")]
public static class brooexposure_NullDateTime
{
    /// <summary>
    /// A missing year, month or day reads as 0, while a missing hour, minute or second below reads
    /// as 99.
    /// </summary>
    public static int property_get_year(NullDateTime o)
    {
        return o.Year ?? 0;
    }

    public static int property_get_month(NullDateTime o)
    {
        return o.Month ?? 0;
    }

    public static int property_get_day(NullDateTime o)
    {
        return o.Day ?? 0;
    }

    public static int property_get_hour(NullDateTime t)
    {
        return t.Hour.GetValueOrDefault(99);
    }

    public static int property_get_minute(NullDateTime t)
    {
        return t.Minute.GetValueOrDefault(99);
    }

    public static int property_get_second(NullDateTime t)
    {
        return t.Second.GetValueOrDefault(99);
    }
    
	
	public static int property_get_days_ago(NullDateTime o)
    {
        return (int)Math.Truncate((System.DateTime.Now - o.ToDateTime()).TotalDays);
    }

    /// <summary>
    /// The hour is unpadded, and missing parts become empty text: hour 9, minute 5, no second gives
    /// "9:05:".
    /// </summary>
    public static string property_get_time_as_string(NullDateTime o)
    {
        return o.Hour.ToString() + ":" + o.Minute?.ToString("00") + ":" + o.Second?.ToString("00");
    }
    
    /// <summary>
    /// The tick count is divided as a long before conversion to double, so fractions of a second
    /// are dropped.
    /// </summary>
    public static double property_get_total_seconds(NullDateTime o)
    {
        return o.ToDateTime().Ticks / TimeSpan.TicksPerSecond;
    }

    public static double property_get_total_milliseconds(NullDateTime o)
    {
        return o.ToDateTime().Ticks / TimeSpan.TicksPerMillisecond;
    }

	
    /// <summary>
    /// A null b gives 0; otherwise it returns the seconds from b to a, truncated to an int.
    /// </summary>
    public static int constmethod_subtract(NullDateTime a, NullDateTime b)
    {
        if (b == null)
        {
            return 0;
        }
        return (int)(a.ToDateTime() - b.ToDateTime()).TotalSeconds;
    }
}

/// <summary>
/// Both methods forward to the Sooid's own Encode and ToString.
/// </summary>
[Extension(typeof(Sooid))]
public static class brooexposure_Sooid
{
    public static string constmethod_encode(Sooid o)
    {
        return o.Encode();
    }

    public static string constmethod_to_string(Sooid o)
    {
        return o.ToString();
    }
}
