namespace Zalsabex.Broker.Transport;

using System;

/// <summary>
/// Final per-period processing-speed telemetry for one played track. <see cref="Speed"/>
/// is the last known speed captured before playback stopped, or null when no speed was
/// ever reported for the period. Dropouts counts the playback gaps.
/// </summary>
internal readonly record struct ProcessingSpeedSummary(double? Speed, double DurationSeconds, int Dropouts = 0, double DropoutSeconds = 0);

/// <summary>
/// Tracks the processing-speed measurement period for the current track.
///
/// A period opens at Start and closes when a report without a speed arrives. The
/// last measured speed at that point is the reported speed. A period without dropouts
/// is dropped when it was never measured or is shorter than MinReportSeconds.
/// </summary>
internal sealed class ProcessingSpeedSession
{
  /// <summary>
  /// With no dropouts, a 9.5 second period is dropped and a 10 second one is reported.
  /// </summary>
  internal const double MinReportSeconds = 10;

  bool _open;
  DateTime? _started;
  double? _last;
  int _dropouts;
  double _dropout_seconds;

  public void Start()
  {
    this._open = true;
    this._started = null;
    this._last = null;
    this.ClearDropouts();
  }

  public void Dropout(double seconds)
  {
    // Dropouts outside an open period are ignored, so nothing is counted between a stop and the
    // next Start or Resume.
    if (!this._open) return;

    this._dropouts += 1;
    this._dropout_seconds += seconds;
  }

  void ClearDropouts()
  {
    this._dropouts = 0;
    this._dropout_seconds = 0;
  }

  public ProcessingSpeedSummary? Report(double? speed, DateTime now)
  {
    if (speed is double s)
    {
      this._last = s;
      // The clock starts at the first speed reported while open; later speeds keep the original
      // start. Speeds arriving while closed update _last only.
      if (this._open) this._started ??= now;
      return null;
    }

    this._open = false;
    var dropouts = this._dropouts;
    var dropout_seconds = this._dropout_seconds;
    // Reset before returning so the next period never inherits this period's dropout count or
    // time.
    this.ClearDropouts();
    var started = this._started;
    // Zero when no speed was reported while open; such a period is only returned if it had
    // dropouts, with a null speed.
    var duration = started is null ? 0.0 : (now - (DateTime) started).TotalSeconds;
    var measured = this._started is not null;
    this._started = null;

    // Without dropouts, only a measured period of at least MinReportSeconds is reported.
    if (dropouts == 0 && (!measured || duration < MinReportSeconds)) return null;

    return new ProcessingSpeedSummary(measured ? this._last : null, duration, dropouts, dropout_seconds);
  }

  /// Re-open the session after a stop-to-seek resume starts publishing speed again, so a
  /// following stop still reports (unless no speed was ever reported).
  public void Resume(DateTime now)
  {
    this._open = true;
    // Unlike Start, keeps dropouts and the last speed; with no speed ever seen the period stays
    // unmeasured.
    if (this._last is not null) this._started ??= now;
  }
}
