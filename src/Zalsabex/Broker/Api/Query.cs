/*
 * Describes a live, read-only list that raises events as elements are added or removed. It offers
 * index lookups by number, by text and by character-prefix navigation, each answered through a
 * callback.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface Query<ELEMENT> : IReadOnlyList<ELEMENT>, IDisposable

  {
    event Action<Query<ELEMENT>, ELEMENT> ElementAdded;
    event Action<Query<ELEMENT>, ELEMENT> ElementRemoved;
    event Action<Query<ELEMENT>> Changed;

    void NumericIndexOf(int value, Base.ResultCallback<int> index);

    void AlphaIndexOf(string value,
                      AlphaIndexOfMode mode,
                      Base.ResultCallback<int> index);

    void AlphaNavNextChars(IList<IList<char>> prefix,
                           Base.ResultCallback<IList<HistogramItem<char>>> chars);

    void AlphaNavIndexOf(IList<IList<char>> prefix,
                         Base.ResultCallback<int> index);
  }
}
