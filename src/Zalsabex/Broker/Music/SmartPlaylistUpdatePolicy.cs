namespace Zalsabex.Broker.Music
{
  /// <summary>
  /// Decides which kind of smart-playlist update, if any, a refresh makes, as
  /// a pure function of its inputs.
  /// </summary>
  internal static class SmartPlaylistUpdatePolicy
  {
    internal static SmartPlaylistUpdate Decide( long elapsedms, int changedcount,
      bool updatedonce, int livequerycount, bool inbackgroundwindow,
      long mssincelastupdate, int unconditionalintervalms, int intervalms )
    {
      // Under 15 ms without a prior update always gives Initial, before any other rule is tried.
      if( elapsedms < 15L && !updatedonce )
        return SmartPlaylistUpdate.Initial;
      if( livequerycount > 0 && changedcount > 0 )
        return SmartPlaylistUpdate.LiveChange;
      if( inbackgroundwindow )
      {
        if( mssincelastupdate > unconditionalintervalms )
          return SmartPlaylistUpdate.Unconditional;
        // The interval rule fires only when elapsed time is also under 15 ms.
        if( elapsedms < 15L && mssincelastupdate > intervalms )
          return SmartPlaylistUpdate.Interval;
      }
      return SmartPlaylistUpdate.None;
    }
  }
}
