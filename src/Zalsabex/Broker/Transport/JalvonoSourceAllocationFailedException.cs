/*
 * Marker exception with no members beyond those of Exception.
 */
using System;

namespace Zalsabex.Broker.Transport;

internal class JalvonoSourceAllocationFailedException : Exception
{
}
