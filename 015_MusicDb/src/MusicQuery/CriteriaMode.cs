using System;

namespace MusicQuery
{
  /// <summary>
  /// Whether a stored query criterion keeps (Include) or drops (Exclude) the items it matches;
  /// the library's query extensions map the broker's CriteriaMode onto it and back.
  /// </summary>
  public enum CriteriaMode
  {
    Include,
    Exclude,
  }
}
