/*
 * Adds the QobuzDebug switch to the zalsabex.broker.qobuz group that IQobuzBits also declares, so
 * key names across the two interfaces must stay distinct.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.qobuz")]
public interface IQobuzHttpLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Log one line for each outgoing Qobuz API request, with the method and the full URL including the query string. The warnings for a failed HTTP status remove the query string. The warnings for a response that is not valid JSON, or that cannot be parsed, log the full URL whatever this bit is.")]
    public bool QobuzDebug => false;
}
