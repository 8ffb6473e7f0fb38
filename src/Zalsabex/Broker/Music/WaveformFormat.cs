using System;
using System.Linq;

using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Music;

// The packed waveform file is [version byte][peak row][treble row], 2001 bytes.
public static class WaveformFormat
{
  public const byte Version = 3;
  public const int Points = 1000;
  public const int DisplayPoints = 2000;
  /// <summary>
  /// 1 + 2 × 1000 = 2001 bytes.
  /// </summary>
  public const int PackedLength = 1 + 2 * Points;

  const double PeakRangeDb = 30; // window the original row is stretched into
  const double TrebleRangeDb = 40; // window the treble row is stretched into
  const double MinRangeDb = 6; // never stretch less, or quiet rows become noise
  const byte MinStretchPeak = 4; // rows whose loudest point is below this are not stretched

  // Blending the treble row into the display is gated by this bit: without
  // it, peak stays the whole waveform.
  public const string TrebleBlendBit = "zalsabex.broker.core.waveform_treble_blend";

  public static byte[] Pack(byte[] peak, byte[] treble)
  {
    if( peak.Length != Points || treble.Length != Points )
      throw new ArgumentException( $"peak and treble must each hold {Points} values" );
    var file = new byte[PackedLength];
    file[ 0 ] = Version;
    Array.Copy( peak, 0, file, 1, Points );
    Array.Copy( treble, 0, file, 1 + Points, Points );
    return file;
  }

  public static bool IsPacked( byte[] waveform )
  {
    // A different version byte at the same length counts as unpacked.
    return waveform != null && waveform.Length == PackedLength && waveform[ 0 ] == Version;
  }

  // A treble row exists when any byte after the peak row is nonzero.
  public static bool HasTreble( byte[] waveform )
  {
    if( !IsPacked( waveform ) )
      return false;
    for( var i = 1 + Points; i < waveform.Length; ++i )
      if( waveform[ i ] != 0 )
        return true;
    return false;
  }

  // Finished once the packed file carries a treble row, or when its peak row
  // is too quiet to stretch.
  public static bool IsComplete( byte[] waveform )
  {
    // A quiet peak row counts as complete even with no treble row.
    return HasTreble( waveform )
      || (IsPacked( waveform ) && new ArraySegment<byte>( waveform, 1, Points ).Max() < MinStretchPeak);
  }

  // Stored file -> DisplayPoints display bytes.
  public static byte[] Display( byte[] waveform )
  {
    return Display( waveform, Zalsabex.BitsManagement.Bits.Get( TrebleBlendBit ).GetBool( false ) );
  }

  public static byte[] Display( byte[] waveform, bool blend )
  {
    if( waveform == null || waveform.Length == 0 )
      return waveform;

    if( !IsPacked( waveform ) )
    {
      // Matches the packed length but not this Version.
      if( waveform.Length == PackedLength )
        return null; // unknown future version; draw nothing until this build knows it

      // Legacy single-row data: quiet rows are returned unchanged, others are stretched.
      return waveform.Max() < MinStretchPeak
        ? waveform
        : Stretch( PeakDb( waveform ), PeakRangeDb );
    }

    var peak = new ArraySegment<byte>( waveform, 1, Points ).ToArray();
    var treble = new ArraySegment<byte>( waveform, 1 + Points, Points ).ToArray();

    if( peak.Max() < MinStretchPeak )
    {
      // Each source point repeats twice, because 2000 display points are drawn from 1000.
      return Enumerable.Range( 0, DisplayPoints )
        .Select( i => peak[ i * Points / DisplayPoints ] )
        .ToArray();
    }

    var peakdb = Stretch( PeakDb( peak ), PeakRangeDb );
    // Treble bytes map linearly onto −100..0 dB, so byte 255 is 0 dB.
    var trebledb = Stretch( treble.Select( b => b / 255.0 * 100 - 100 ).ToArray(), TrebleRangeDb );

    // Without the bit, peak stays whole.
    var w = blend && HasTreble( waveform ) ? PeakWeight( peak ) : 1.0;
    var output = new byte[DisplayPoints];
    for( var i = 0; i < DisplayPoints; ++i )
    {
      var source = i * Points / DisplayPoints;
      output[ i ] = (byte) Math.Round( w * peakdb[ source ] + (1 - w) * trebledb[ source ] );
    }
    return output;
  }

  // How much the peak row weighs in a blend: the gap between the loudest and
  // the median peak, in decibels, scaled into 0..1.
  internal static double PeakWeight( byte[] peak )
  {
    var db = PeakDb( peak ).OrderBy( x => x ).ToArray();
    // For example, if the loudest point is 8 dB above the median, (8 − 2) / 4 = 1.5, which clamps
    // to 1. A gap of 2 dB or less gives 0, so treble alone is drawn.
    return Math.Clamp( ( db[ db.Length - 1 ] - db[ db.Length / 2 ] - 2.0 ) / 4, 0, 1 );
  }

  static double[] PeakDb( byte[] peak )
  {
    // Zero is clamped to 1 so Log10 stays finite; byte 1 is about −48 dB.
    return peak.Select( b => 20.0 * Math.Log10( Math.Max( (int) b, 1 ) / 255.0 ) ).ToArray();
  }

  // Stretches a row of decibels into bytes, one definition for every row.
  static byte[] Stretch( double[] db, double rangedb )
  {
    var ordered = db.OrderBy( x => x ).ToArray();
    var top = ordered[ ordered.Length - 1 ];
    // The floor is the 5th-percentile value or top minus the range, whichever is higher. This
    // keeps a few near-silent points from widening the scale.
    var floor = Math.Max( top - rangedb, ordered[ ordered.Length / 20 ] );
    if( top - floor < MinRangeDb )
      floor = top - MinRangeDb;
    // Points below the floor become 0. For example, top −3 and floor −33 map −18 to 128.
    return db.Select( x => (byte) Math.Round( 255 * Math.Clamp( (x - floor) / (top - floor), 0, 1 ) ) ).ToArray();
  }
}
