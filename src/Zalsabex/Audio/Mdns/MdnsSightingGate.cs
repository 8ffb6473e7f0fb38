namespace Zalsabex.Audio.Mdns;

using System.Collections.Generic;

/// <summary>
/// Decides a device's downstream fate from its accumulated TXT and SRV
/// answers. Works on a snapshot of the entry so later changes to the live
/// object cannot affect the decision.
///
/// <para>
/// A device is judged only once both TXT and SRV answers have arrived.
/// TTL=0 sightings are routed through the goodbye grace window before
/// the dispatchability check.
/// </para>
/// </summary>
public sealed class MdnsSightingGate
{
    private readonly MdnsGoodbyeGrace<MdnsDiscoveryData> _grace;

    public MdnsSightingGate(MdnsGoodbyeGrace<MdnsDiscoveryData> grace)
    {
        _grace = grace;
    }

    /// <summary>
    /// Decides one device's fate and hands back the snapshot taken of it,
    /// or null when the records are still incomplete.
    /// </summary>
    public SightingOutcome Admit(MdnsDiscoveryData entry, out MdnsDiscoveryData? sighting)
    {
        sighting = null;
        // TXT and SRV come in separate answers; judging before both have arrived would dispatch a
        // half-filled record.
        if (!entry.GotTXT || !entry.GotSRV)
        {
            return SightingOutcome.Incomplete;
        }
        // The snapshot is what the grace window holds and what is handed back, so later changes to
        // the live entry cannot alter a held goodbye.
        sighting = entry.Clone();
        // The grace check runs before dispatchability, so a goodbye is held even for a record that
        // would then be judged undispatchable.
        if (!_grace.ShouldDispatchNow(sighting.DeviceId, sighting.TTL, sighting))
        {
            return SightingOutcome.Deferred;
        }
        if (!sighting.IsDispatchable)
        {
            return SightingOutcome.Undispatchable;
        }
        return SightingOutcome.Dispatch;
    }

    /// <summary>Pending goodbyes whose grace window has elapsed.</summary>
    public List<MdnsDiscoveryData> TakeDueGoodbyes() => _grace.TakeDueGoodbyes();
}

public enum SightingOutcome
{
    /// <summary>Records arrive in separate packets; wait for the rest.</summary>
    Incomplete,

    /// <summary>TTL=0 held in the grace window.</summary>
    Deferred,

    /// <summary>The device is not dispatchable.</summary>
    Undispatchable,

    /// <summary>Enough is present to dispatch this device.</summary>
    Dispatch,
}
