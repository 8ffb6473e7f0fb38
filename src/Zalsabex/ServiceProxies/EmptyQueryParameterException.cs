using System;
using System;

namespace Zalsabex.ServiceProxies;


/// <summary>
/// Thrown when a query parameter was supplied but every entry was null or empty.
/// </summary>
public sealed class EmptyQueryParameterException(string paramname) : Exception($"query parameter '{paramname}' was supplied but every entry was null or empty")
{
    /// <summary>
    /// Name the caller supplied, kept so handlers can report which parameter held only null or
    /// empty entries.
    /// </summary>
    public string ParameterName { get; } = paramname;
}
