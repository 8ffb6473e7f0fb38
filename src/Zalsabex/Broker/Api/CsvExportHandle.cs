/*
 * Names a CSV export file by relative path and its size in bytes.
 */
#region Using directives

using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class CsvExportHandle
{
    public string RelativePath { get; set; }
    public long ByteLength { get; set; }
}
