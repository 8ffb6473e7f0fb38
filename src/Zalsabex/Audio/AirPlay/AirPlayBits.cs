/*
 * Exposes boolean settings from the shared Bits store through IAirPlayBitReader.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.Audio.AirPlay;

// Adapts the singleton Bits store to IAirPlayBitReader, so the
// protocol code can stay free of the BitsManagement dependency.
public sealed class AirPlayBits : IAirPlayBitReader {
  public static readonly AirPlayBits Instance = new();
  /// <summary>
  /// Looks the key up in Bits, which applies the default.
  /// </summary>
  public bool GetBool(string key, bool defaultValue) => Bits.Get(key).GetBool(defaultValue);
}
