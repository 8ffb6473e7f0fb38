/*
 * Persists the last metadata refresh time as a round-trip ISO 8601 string in a durable registry
 * key and reads it back; Write uses the "o" format so Read can parse it with RoundtripKind and
 * keep the DateTimeKind.
 */
using System;

namespace Zalsabex.Broker.Music;

// Stores the time of the last metadata refresh in a durable registry key.
internal sealed class RegistryMetadataRefreshWatermarkStore : IMetadataRefreshWatermarkStore
{
    private readonly Zalsabex.DurableRegistryKey _reg =
        new Zalsabex.DurableRegistryKey(
            "Core",
            "last_updatemetadata_spin",
            "[updatemetadata] could not record last_updatemetadata_spin; the metadata refresh will run again on the next launch",
            Base.Log.WriteWarning);

    public DateTime? Read()
    {
        if (!_reg.Exists || _reg.String == "")
        {
            return null;
        }
        try
        {
            return DateTime.Parse(_reg.String, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
        catch (Exception e)
        {
            Base.Log.WriteWarning($"[updatemetadata] failed to parse last_updatemetadata_spin: {e}");
            // An unparsable value yields DateTime.MinValue rather than null, so callers see a very
            // old refresh instead of none.
            return DateTime.MinValue;
        }
    }

    public void Write(DateTime when)
    {
        _reg.Write(when.ToString("o"));
    }
}
