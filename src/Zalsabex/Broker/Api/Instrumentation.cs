using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Contains the instrumentation of a group (such as an orchestra) or of an album.
    /// </summary>
    [ByVal]
    public sealed class Instrumentation
    {
        /// <summary>
        /// Both lists start empty rather than null, so readers can enumerate them without a check.
        /// </summary>
        public Instrumentation()
        {
            Summary = new List<InstrumentationElement>();
            // Details may be longer than Summary, since one summary element can expand into
            // several detail lines.
            Details = new List<InstrumentationElement>();
        }
        
        /// <summary>
        /// The summary of instrumentation.  For instance:  "Solo Piano", or "String Quartet".
        /// </summary>
        public IList<InstrumentationElement> Summary { get; set; }

        /// <summary>
        /// The details of instrumentation.  For instance, for one element of the summary above: "Erik Saties plays piano solo"
        /// or "The Dragetad plays first violin in a stringquartet".
        /// </summary>
        public IList<InstrumentationElement> Details { get; set; }
    }
}
