/*
 * Flags choosing whether a CSV export includes tracks, albums, or both.
 */
#region Using directives

using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class CsvExportSpec
{
    public bool Tracks { get; set; }
    public bool Albums { get; set; }
}
