/*
 * Distinguishes Instrument, which is zero and the default, from Ensemble, which is one.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum InstrumentationElementType {
        Instrument = 0,
        Ensemble = 1,
    }
}
