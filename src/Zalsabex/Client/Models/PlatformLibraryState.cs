using System;

namespace Zalsabex.Client.Models
{
  // Whether a surface shows a Favorite entry and a Listen Later entry for the
  // playing track, and whether the track is marked on each.
  //
  // Equatable, so an unchanged state is detectable.
  internal struct PlatformLibraryState : IEquatable<PlatformLibraryState>
  {
    public bool FavoriteShown;
    public bool IsFavorite;
    // The Listen Later entry, sibling of Favorite.
    public bool LaterShown;
    public bool IsListenLater;

    /// <summary>
    /// All four fields are compared, so a change in either marked flag counts as a change even
    /// while its entry stays hidden.
    /// </summary>
    public bool Equals(PlatformLibraryState o)
    {
      return FavoriteShown == o.FavoriteShown && IsFavorite == o.IsFavorite && LaterShown == o.LaterShown && IsListenLater == o.IsListenLater;
    }

    public override bool Equals(object o)
    {
      return o is PlatformLibraryState other && Equals(other);
    }

    public override int GetHashCode()
    {
      // Each flag takes its own bit, so the hash is a value from 0 to 15 and differs exactly when
      // the states differ.
      return (FavoriteShown ? 1 : 0) | (IsFavorite ? 2 : 0) | (LaterShown ? 4 : 0) | (IsListenLater ? 8 : 0);
    }

    public static bool operator ==(PlatformLibraryState a, PlatformLibraryState b) { return a.Equals(b); }

    public static bool operator !=(PlatformLibraryState a, PlatformLibraryState b) { return !a.Equals(b); }
  }
}
