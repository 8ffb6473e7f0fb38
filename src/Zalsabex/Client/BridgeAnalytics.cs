using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Threading;

using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Analytics;

namespace Zalsabex.Client
{
  //This machine's analytics when it runs as a managed control's in process bridge, kept off the kiosk and server paths that install their own analytics
  public static class BridgeAnalytics
  {
    //The upstream compatible bit gating this machine's analytics sends
    public const string EnabledBitName = "zalsabex.base.bridge_analytics_enabled";

    //The send gate a client running on this machine uses, reined with the same bit that gates this machine's own analytics
    public static Func<bool> SendGate(string bitname)
    {
      // The bit is read on every call, not captured once, so changing it affects later sends
      // without a restart.
      return () => Bits.Get(bitname).GetBool(true);
    }

    //The user id a client's events carry on this machine, built from the bridge's unique id
    public static string UserId(Guid uniqueid)
    {
      // The Guid follows the prefix in its default hyphenated 36-character form.
      return "roonbridge:" + uniqueid;
    }

    //Start this machine's analytics; unavailability leaves analytics off until the next launch, never a startup failure
    public static void Start(string rootdir, Guid uniqueid)
    {
      try
      {
        BridgeAnalytics.Open(rootdir, uniqueid, SendGate(EnabledBitName));
      }
      catch (Exception ex)
      {
        WarnBestEffort("[analytics] could not start, analytics is off until the next launch: {0}", ex.Message);
        return;
      }

      //The app.launched counter is the install count, so each launch sends at most one, counted from this machine's first analytics launch, and launches inside Window of one already sent fold into its launches_suppressed count; the send runs on a pool thread
      string path = LaunchThrottle.PathIn(rootdir);
      DateTime now = DateTime.UtcNow;
      bool recorded;
      // Admit writes the count on this thread, so it is on disk before Start returns; only the
      // send runs on the pool.
      long? suppressed = LaunchThrottle.Admit(path, now, out recorded);
      if (suppressed == null)
      {
        InfoBestEffort("[analytics] app.launched suppressed: one was sent less than {0} minutes ago", LaunchThrottle.Window.TotalMinutes);
        return;
      }

      // The launch time is passed through, so Sent starts the window at the launch, not at the
      // send's completion.
      ThreadPool.QueueUserWorkItem(_ => NotifyLaunched(path, now, suppressed.Value, recorded));
    }

    //Initialize the process analytics client and tag this machine's user id, throwing when analytics is unavailable
    public static void Open(string rootdir, Guid uniqueid, Func<bool> sendGate)
    {
      ClientAnalytics.Instance.Init(rootdir, sendGate);
      EventManager.Instance.AddUserId(UserId(uniqueid));
    }

    private static void NotifyLaunched(string path, DateTime nowutc, long suppressed, bool recorded)
    {
      try
      {
        //Analytics events must not fail their caller, a lost launch and a retried one are both harmless
        ClientAnalytics.NotifyAppLaunched(null, new Dictionary<string, PropertyValue> { { LaunchThrottle.SuppressedProperty, (PropertyValue)suppressed } });
      }
      catch (Exception ex)
      {
        WarnBestEffort("[analytics] app.launched not sent, the next launch sends instead: {0}", ex.Message);
        return;
      }

      //The window only advances once the counter is drained, a failed send or write keeps the granted one so the next launch retries it
      if (recorded)
      {
        // When Admit could not write, the window is not advanced either.
        LaunchThrottle.Sent(path, nowutc);
      }
    }

    /// <summary>
    /// Logging failures are swallowed so the best-effort paths never throw.
    /// </summary>
    private static void WarnBestEffort(string format, params object[] args)
    {
      try
      {
        Log.WriteWarning(format, args);
      }
      catch
      {
      }
    }

    private static void InfoBestEffort(string format, params object[] args)
    {
      try
      {
        Log.WriteInfo(format, args);
      }
      catch
      {
      }
    }

    //The app.launched throttle state, the UTC ticks of the last window and the launches suppressed since, as one invariant text line
    public static class LaunchThrottle
    {
      //Event property carrying the launches suppressed since the last app.launched in this machine's install
      public const string SuppressedProperty = "launches_suppressed";

      //Launches inside this window of an app.launched already sent fold into that counter
      public static readonly TimeSpan Window = TimeSpan.FromMinutes(10);

      //This machine's throttle file in its install data
      public static string PathIn(string rootdir)
      {
        return Path.Combine(rootdir, "Database", "Orbit", "app_launched_throttle");
      }

      //Admits one launch against the file, counting it before anything else via a temp then move so a crash leaves the previous bytes; returns the suppressed count for the caller to send when the previous window had elapsed, and null when suppressed; recorded reports whether the count was written, and an unwritable file admits rather than dropping the event, since a duplicate is the lesser loss
      public static long? Admit(string path, DateTime nowutc, out bool recorded)
      {
        DateTime lastsent;
        long suppressed;
        if (!TryRead(path, out lastsent, out suppressed))
        {
          //Unreadable, unseeded, torn or in unsafe range bytes start the next window
          suppressed = 0;
        }
        // The write comes before the window check, so every launch, suppressed or not, bumps the
        // stored count.
        recorded = Write(path, lastsent, suppressed + 1);
        if (!recorded)
        {
          // Returns 0 rather than null, so the event still sends, with a zero count.
          return 0;
        }

        // A failed read leaves lastsent at tick 0, so any time counts as elapsed. Example: sent at
        // T, launches at T+2 and T+5 store 2, and a launch at T+12 stores 3 and returns 2.
        if (nowutc < lastsent || nowutc - lastsent >= Window)
        {
          return suppressed; //Window elapsed (or clock stepped backwards): the caller sends the counter
        }

        return null;
      }

      //Records a send that has departed, restarting the window with the counter drained
      public static void Sent(string path, DateTime nowutc)
      {
        Write(path, nowutc, 0);
      }

      private static bool TryRead(string path, out DateTime lastsent, out long suppressed)
      {
        lastsent = default(DateTime);
        suppressed = 0;
        string[] fields;
        try
        {
          // The format is "<ticks> <count>" separated by one space.
          fields = File.ReadAllText(path).Split(' ');
        }
        catch
        {
          return false; //Missing is first run; a transient read error is also safe to treat as first run, and the next write retries the file
        }

        if (fields.Length != 2)
        {
          return false; //Torn write or junk
        }

        //Out of range bytes are as untrusted as torn text
        long ticks;
        // NumberStyles.None rejects signs and padding. A tick count above MaxValue would make the
        // DateTime constructor throw.
        if (!long.TryParse(fields[0], NumberStyles.None, CultureInfo.InvariantCulture, out ticks) || ticks > DateTime.MaxValue.Ticks)
        {
          return false;
        }
        // long.MaxValue is rejected so the +1 in Admit cannot overflow.
        if (!long.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out suppressed) || suppressed == long.MaxValue)
        {
          return false;
        }

        lastsent = new DateTime(ticks, DateTimeKind.Utc);
        return true;
      }

      private static bool Write(string path, DateTime lastsent, long suppressed)
      {
        // The temp file is in the same directory, so the move replaces the target by rename.
        string tmp = path + ".tmp";
        try
        {
          File.WriteAllText(tmp, lastsent.Ticks.ToString(CultureInfo.InvariantCulture) + " " + suppressed.ToString(CultureInfo.InvariantCulture));
          File.Move(tmp, path, true);
          return true;
        }
        catch (Exception ex)
        {
          // A leftover temp file is harmless, since the next Write overwrites it.
          try { File.Delete(tmp); } catch { }
          BridgeAnalytics.WarnBestEffort("[analytics] could not record the app.launched throttle, launches send until it can be written: {0}", ex.Message);
          return false;
        }
      }
    }
  }
}
