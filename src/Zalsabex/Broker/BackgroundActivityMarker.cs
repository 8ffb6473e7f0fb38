using System;
using System.Diagnostics;
using System.Threading;
using Base;

namespace Zalsabex.Broker
{
// Last-monotonic-stamp signal for "the broker did real work", stamped by the
// background statuses on real progress and read back as IdleFor / LastSource.
//
// Plain write of the source: this is a signal for a slow poller, not a
// correctness timer, so a rare lost concurrent stamp is harmless.
public class BackgroundActivityMarker
{
   public BackgroundActivityMarker()
   {
      // Starts the idle clock at construction, so IdleFor measures from startup until the first
      // real stamp.
      m_stamp = Stopwatch.GetTimestamp();
      m_source = "startup";
   }

   public void Stamp(string source)
   {
      // The source is written before the stamp, so a reader seeing the new stamp usually also sees
      // its source; a concurrent Stamp may still pair one caller's source with another's time.
      m_source = source;
      Volatile.Write(ref m_stamp, Stopwatch.GetTimestamp());
   }

   public string LastSource => m_source;

   // Clamped at zero in case the counter runs backwards.
   public TimeSpan IdleFor
   {
      get
      {
         long now = Stopwatch.GetTimestamp();
         long diff = now - Volatile.Read(ref m_stamp);
         if(diff < 0) diff = 0;
         return TimeSpan.FromSeconds((double)diff / Stopwatch.Frequency);
      }
   }

   private long m_stamp;
   private volatile string m_source;
}
}
