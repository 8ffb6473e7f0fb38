/*
 * Holds spreadsheet export bytes together with the file extension to save them under.
 */
#region Using directives

using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class DumpToExcelResult
{
    public byte[] Data { get; set; }
    public string FileExtension { get; set; }
};
