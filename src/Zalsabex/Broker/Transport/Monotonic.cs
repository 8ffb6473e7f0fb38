using System;
using System.Diagnostics;

namespace Zalsabex.Broker.Transport;

/// <summary>
/// Process-local monotonic clock. It keeps advancing steadily even when the
/// system clock is moved.
///
/// Seeded once at type initialization from DateTime.UtcNow (wall time) plus a
/// Stopwatch baseline. Subsequent calls advance by Stopwatch ticks, so a jump
/// in the system clock is never seen.
///
/// If wall time jumps backward, differences from this clock remain positive
/// and meaningful. If wall time jumps forward, the same applies. The two
/// clocks deliberately diverge over long-running process lifetimes.
///
/// Returned as DateTime in UTC for API parity with DateTime.UtcNow.
/// </summary>
public static class Monotonic
{
  private static readonly Stopwatch _sw;
  private static readonly DateTime _base;

  /// <summary>
  /// Runs once before first use, so every value of Now shares this one seed for the whole process.
  /// </summary>
  static Monotonic()
  {
    // Started before the wall-time read so the baseline is never later than the seed.
    _sw = Stopwatch.StartNew();
    _base = DateTime.UtcNow;
  }

  /// <summary>Current time on the monotonic clock, UTC.</summary>
  public static DateTime Now
  {
    get
    {
      // Dividing by Frequency converts raw ticks to seconds on any platform; e.g. 30,000,000 ticks
      // at 10 MHz is 3.0 s.
      double elapsedSeconds = (double)_sw.ElapsedTicks / Stopwatch.Frequency;
      // Only elapsed Stopwatch time is added, so later system clock changes never reach this
      // value.
      return _base.AddSeconds(elapsedSeconds);
    }
  }

  /// <summary>Current time on the monotonic clock as milliseconds since DateTime.MinValue.</summary>
  public static long NowMs => Now.Ticks / TimeSpan.TicksPerMillisecond;
}
