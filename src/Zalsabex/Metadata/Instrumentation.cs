/*
 * Holds two independent lists of entries, Summary and Details, each created empty; callers can add
 * to them but cannot replace them. Each entry's Count is optional.
 */
using System.Collections.Generic;

namespace Zalsabex.Metadata;

public sealed class Instrumentation
{
    public IList<InstrumentationElement> Summary { get; private set; } = new List<InstrumentationElement>();
    public IList<InstrumentationElement> Details { get; private set; } = new List<InstrumentationElement>();
}

public sealed class InstrumentationElement
{
    public InstrumentationElementType Type { get; set; }
    public string Name { get; set; }
    public int? Count { get; set; }
}
