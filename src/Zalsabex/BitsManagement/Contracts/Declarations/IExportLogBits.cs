/*
 * Declares the zalsabex.broker.export group with one boolean for the broker-side Soundiiz export
 * log. The client-side export log is IClientBits.ExportDebug.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.export")]
public interface IExportLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Log the broker side of the export to Soundiiz CSV: each track and album row as it is written, and the track lookups behind it, including the tracks that had to be fetched from the metadata service. Errors in the library CSV and Excel exports are logged without this bit.")]
    public bool Debug => false;
}
