/*
 * Reports one signal path stage's filter, shaper and mode as strings, and its Rate as a nullable
 * int that callers must check.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface HQPlayerSignalPathElement
    {
        string             Filter                     { get; }
        string             Shaper                     { get; }
        Nullable<int>      Rate                       { get; }
        string             Mode                       { get; }
    }
}
