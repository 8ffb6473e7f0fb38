using System.Collections;

namespace Zendazo;

/// <summary>
/// A collection in a state tree that StateSync walks: its identity tells whether it changed, its
/// items are the nodes below it.
/// </summary>
public interface IStateCollection
{
    object Identity { get; }
    IEnumerable Items { get; }
}
