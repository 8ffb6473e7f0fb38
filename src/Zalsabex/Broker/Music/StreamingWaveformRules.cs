using System;

namespace Zalsabex.Broker.Music
{
  // The rules for asking the cloud about a track's waveform and for uploading one.
  static class StreamingWaveformRules
  {
    // When to ask at all: only while sharing, for an owned service track
    // without a stored waveform, or for a borrowed one without a record.
    public static bool MayAskTheCloud( bool in_library, bool service_row, bool has_stored,
      bool has_record, bool sharing )
    {
      // Out of the library the service-row and stored flags are ignored; only the record decides.
      return sharing && (in_library ? service_row && !has_stored : !has_record);
    }

    // A receive that ended before its clock ran out was stopped; one that
    // ran out its clock timed out. Bounds in ms.
    public static StreamingCloudOutcome CutShort( long waited_ms, long timeout_ms )
    {
      // Equal times count as a timeout.
      return waited_ms < timeout_ms ? StreamingCloudOutcome.Stopped : StreamingCloudOutcome.Timeout;
    }

    // What may go up: a Miss over data analyzed to the track's length, with
    // the loudness measured and a treble row present.
    public static bool MayUpload( StreamingCloudOutcome? outcome,
      long analyzed_lengthms, long track_lengthms, double loudness, bool has_treble )
    {
      // Zero or negative analyzed lengths are refused. LengthWithin then requires a positive track
      // length.
      return outcome == StreamingCloudOutcome.Miss
          && analyzed_lengthms > 0
          && LengthWithin( analyzed_lengthms, track_lengthms )
          && double.IsFinite( loudness )
          && has_treble;
    }

    // Stop decoding when analysis is not allowed, or when stopped and the
    // file is not yet fully cached.
    public static bool StopsDecode( bool analysis_allowed, bool stopped, Func<bool> fully_cached )
    {
      // fully_cached is evaluated only when analysis is allowed and the receive was stopped.
      return !analysis_allowed || (stopped && !fully_cached.Invoke());
    }

    // The proposed-length test: a length matches when within a second or one
    // percent (in milliseconds) of what playback reports.
    public static bool LengthWithin( long storedms, long playingms )
    {
      if( playingms <= 0 )
        return false;
      // For example, a track of 300000 ms allows ±3000 ms. Under 100 s the one-second floor
      // applies.
      return Math.Abs( storedms - playingms ) <= Math.Max( 1000, playingms / 100 );
    }
  }
}
