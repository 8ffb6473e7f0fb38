namespace Zalsabex.Broker.Music
{
  // Decisions made when saving playlists, as pure functions.
  internal static class PlaylistStoragePolicy
  {
    // true when the incoming modification stamp is set and equals the held one.
    internal static bool IsAlreadyHeld( long? heldmtime, long eventmtime )
      => eventmtime != 0 && heldmtime == eventmtime;

    // true when the held stamps differ from the incoming ones;
    // missing held stamps count as changed.
    internal static bool StampsMoved( long? heldctime, long? heldmtime, long ctime, long mtime )
      => heldctime != ctime || heldmtime != mtime;

    // true when the computed content came out empty, held items exist, and the source still has tracks.
    internal static bool KeepsHeldItems( int computed, int held, int? sourcetrackcount )
      => computed == 0 && held > 0 && sourcetrackcount > 0;
  }
}
