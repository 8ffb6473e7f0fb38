using System;

namespace MusicQuery
{
  /// <summary>
  /// How a stored query combines the items of one criterion: all of them (And) or any of them (Or);
  /// the library's query extensions map the broker's CriteriaMode onto it and back.
  /// </summary>
  public enum CriteriaMode
  {
    And,
    Or,
  }
}
