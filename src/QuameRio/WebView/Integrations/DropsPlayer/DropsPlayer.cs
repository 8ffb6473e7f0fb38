using Base;
using System.Collections.Generic;
using Zendazo;

namespace QuameRio.WebView.Integrations.DropsPlayer;

/// <summary>
/// One Zalsabex Play that initiated a Drops round.
/// </summary>
public sealed class DropsPlay
{
    public string dropId { get; }
    public string zalsabexTrackId { get; }
    public DropsPlaybackVariant variant { get; }
    public DropsPlay(string dropId, string zalsabexTrackId, DropsPlaybackVariant variant)
    { this.dropId = dropId; this.zalsabexTrackId = zalsabexTrackId; this.variant = variant; }
}

/// <summary>
/// One feed element, keyed by its drop id.
/// </summary>
public sealed record DropsFeedEntry(string dropId, string collection, string mediaTrackId, string zalsabexTrackId, bool collectionStated = false);

/// <summary>
/// What one drop enacts at its drop moment.
/// </summary>
public sealed record DropsPlaybackVariant(string collection, string mediaTrackId, string zalsabexTrackId, bool collectionStated = false);

/// <summary>
/// Variant semantics for <c>&lt;drop&gt;</c>: the matching feed entry's
/// collection and media track id when both are present. No match, no variant.
/// </summary>
public static class DropsPlaybackVariants
{
    public static DropsPlaybackVariant? Resolve(EquatableArray<DropsFeedEntry> feed, string? dropId)
    {
        // A null or empty id never matches, even when a feed entry carries an empty dropId.
        if (string.IsNullOrEmpty(dropId)) return null;
        // Null feed entries are skipped and ids compare ordinally, so case matters. The first
        // match wins when ids repeat.
        var i = feed.FindIndex(e => e != null && string.Equals(e.dropId, dropId, System.StringComparison.Ordinal));
        if (i < 0) return null;
        var e = feed[i];
        // A match lacking either collection or media track yields no variant rather than a partial
        // one.
        if (string.IsNullOrEmpty(e.collection) || string.IsNullOrEmpty(e.mediaTrackId)) return null;
        return new DropsPlaybackVariant(e.collection, e.mediaTrackId, e.zalsabexTrackId, e.collectionStated);
    }
}

/// <summary>
/// One renderer/output zone: its name, whether something is playing on it, and
/// whether it is the system output of this device.
/// </summary>
public sealed record DropsZoneStatus(string zoneId, string displayName, bool isPlaying, bool isSystemOutput, bool isThisDevice);

public readonly struct DropsZoneReading
{
public readonly string ZoneId, DisplayName;
public readonly bool IsPlaying, IsSystemOutput;
public readonly System.Guid? DeviceMachineId;
public readonly System.Guid? PrivateToMachineId;
public DropsZoneReading(string zoneId, string displayName, bool isPlaying, bool isSystemOutput,
    System.Guid? deviceMachineId, System.Guid? privateToMachineId = null)
{ ZoneId = zoneId; DisplayName = displayName; IsPlaying = isPlaying; IsSystemOutput = isSystemOutput; DeviceMachineId = deviceMachineId; PrivateToMachineId = privateToMachineId; }
}

public static class DropsZones
{
    public static event System.Action? Changed;
    private static IDropsZoneSource? _source;

    public static void Register(IDropsZoneSource source)
    {
        // Unhook the old source first so one change is never forwarded twice. Registering null
        // detaches without attaching anything.
        if (_source != null) _source.Changed -= _Forward;
        _source = source;
        if (_source != null) _source.Changed += _Forward;
        // Fire once at once so listeners re-read zones for the newly registered source.
        _Forward();
    }
    private static void _Forward()
    { var l = Changed; if (l != null) l(); }

    public static void SetPlaying(string zoneId, bool play)
        => _Act(s => s.SetPlaying(zoneId, play), "transport");

    /// <summary>Run one action against the source, logging rather than throwing.</summary>
    private static void _Act(System.Action<IDropsZoneSource> act, string what)
    {
        var s = _source;
        // With no source the action is dropped with only a warning, so callers get no error back.
        if (s == null) { Log.WriteWarning("[Drops] no zone source for {0}", what); return; }
        try { act(s); }
        catch (System.Exception ex) { Log.WriteWarning("[Drops] zone {0} failed: {1}", what, ex.Message); }
    }

    public static EquatableArray<DropsZoneStatus> Current()
    {
        // Read the field once so a concurrent Register cannot swap the source mid-call.
        var s = _source; if (s == null) return EquatableArray<DropsZoneStatus>.Empty;
        // A throwing source reads as no zones, so callers see an empty list rather than an
        // exception.
        try { return DropsZoneSnapshot.From(s.Read(), s.LocalMachineId); }
        catch (System.Exception ex) { Log.WriteWarning("[Drops] zone source threw, treating as no zones: {0}", ex.Message); return EquatableArray<DropsZoneStatus>.Empty; }
    }
}

/// <summary>
/// The reading-to-status mapping: readings without a zone id and outputs private
/// to another machine are left out, and a blank name becomes "Unnamed zone".
/// </summary>
public static class DropsZoneSnapshot
{
    public static EquatableArray<DropsZoneStatus> From(IEnumerable<DropsZoneReading>? readings, System.Guid localMachineId)
    {
        if (readings == null) return EquatableArray<DropsZoneStatus>.Empty;
        var list = new List<DropsZoneStatus>();
        foreach (var r in readings)
        {
            if (string.IsNullOrEmpty(r.ZoneId)) continue;
            // Outputs private to another machine are dropped. When the local id is empty, this
            // filter is skipped and private outputs pass.
            if (r.PrivateToMachineId != null && localMachineId != System.Guid.Empty && r.PrivateToMachineId.Value != localMachineId) continue;
            list.Add(new DropsZoneStatus(r.ZoneId,
                string.IsNullOrWhiteSpace(r.DisplayName) ? "Unnamed zone" : r.DisplayName,
                r.IsPlaying,
                r.IsSystemOutput,
                IsThisDevice(r, localMachineId)));
        }
        return new EquatableArray<DropsZoneStatus>(list.ToArray());
    }

    /// <summary>True when the system output of this device is playing.</summary>
    public static bool SystemOutputInUse(EquatableArray<DropsZoneStatus> zones)
        => zones.FindIndex(z => z != null && z.isPlaying && z.isSystemOutput && z.isThisDevice) >= 0;

    /// <summary>
    /// A reading belongs to this device only when it carries this machine's id;
    /// a reading without its device's machine id proves nothing about which
    /// machine owns it.
    /// </summary>
    private static bool IsThisDevice(DropsZoneReading r, System.Guid localMachineId)
        => localMachineId != System.Guid.Empty && r.DeviceMachineId != null && r.DeviceMachineId.Value == localMachineId;
}

/// <summary>
/// One line of the drops license log.
/// </summary>
public sealed record DropsLicenseEvent(string kind, string vendor, string? mediaTrackId, string? zalsabexTrackId,
    double? playedMs, double? dropMs, System.DateTime atUtc, string? why = null);

/// <summary>
/// Bounded in-memory log of license events. Off by default: nothing is recorded
/// until Enabled is set.
/// </summary>
public static class DropsLicenseLog
{
    public const int Capacity = 500;
    public const string SettingKey = "drops_license_tracking";
    private static readonly object _lock = new object();
    private static readonly Queue<DropsLicenseEvent> _events = new Queue<DropsLicenseEvent>();

    /// <summary>Kind column cell: the kind alone, or "kind (why)" when a reason is
    /// known; an "end" without a reason reads "end (unstated)", and "ended" or an
    /// empty reason adds nothing.</summary>
    public static string KindColumn(string kind, string? why)
    {
        var k = kind ?? "";
        // A null reason marks only "end" as unstated; any other kind comes back bare. For example
        // ("end", null) gives "end (unstated)" and ("start", null) gives "start".
        if (why == null) return k == "end" ? _Annotated(k, "unstated") : k;
        if (why.Length == 0 || why == "ended") return k;
        return _Annotated(k, why);
    }
    private static string _Annotated(string kind, string note)
        => kind.Length == 0 ? "(" + note + ")" : kind + " (" + note + ")";

    public static bool Enabled { get; set; }

    public static void Record(DropsLicenseEvent e)
    {
        // While disabled, events are discarded rather than buffered, so turning Enabled on later
        // does not recover them.
        if (!Enabled || e == null) return;
        lock (_lock)
        {
            _events.Enqueue(e);
            while (_events.Count > Capacity) _events.Dequeue();
        }
    }

    public static DropsLicenseEvent[] Snapshot()
    {
        // Returns a copy taken under the lock, so callers can iterate while Record keeps running.
        lock (_lock) return _events.ToArray();
    }

    public static void Clear() { lock (_lock) _events.Clear(); }
}
