/*
 * Builds the license-report page from the license log. Refresh reads a snapshot, reverses it,
 * formats each event as string columns, and commits the rows, enabled flag and capacity in one
 * Mutate edit. Clear empties the log and then refreshes, so the page matches the log.
 */
using System.Linq;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio.WebView.Integrations.DropsPlayer;

public sealed record DropsLicenseRow(string at, string kind, string vendor, string mediaTrackId,
    string zalsabexTrackId, string playedMs, string dropMs);

public sealed record DropsLicenseState
{
    public EquatableArray<DropsLicenseRow> Rows { get; init; } = EquatableArray<DropsLicenseRow>.Empty;
    public bool Enabled { get; init; }
    public int Capacity { get; init; }
    [Derived] public bool HasRows => Rows.Count > 0;
}

/// <summary>
/// The license report, as a page: every license event the player has recorded, newest
/// first, read from <see cref="DropsLicenseLog"/>. Each event's time is shown in UTC.
/// </summary>
[Zendazo.WebViewIntegration("dropslicense")]
public partial class DropsLicenseConnection : WebViewConnection<DropsLicenseState>
{
    public DropsLicenseConnection() : base(new DropsLicenseState())
    {
        ExternalNavigation = ExternalNavigationPolicy.Block;
        // Fills the state during construction, so the page has rows before any refresh call
        // arrives.
        Refresh();
    }

    [Zendazo.IntegrationMethod]
    public void Refresh()
    {
        var events = DropsLicenseLog.Snapshot();
        // Reversing puts the last-recorded event first; a null vendor shows as "(none)", while
        // null track ids show blank.
        var rows = events.Reverse().Select(e => new DropsLicenseRow(
            Stamp(e.atUtc),
            DropsLicenseLog.KindColumn(e.kind, e.why),
            e.vendor ?? "(none)",
            e.mediaTrackId ?? "",
            e.zalsabexTrackId ?? "",
            Ms(e.playedMs),
            Ms(e.dropMs))).ToArray();
        Mutate(s =>
        {
            s.Rows.Update(_ => new EquatableArray<DropsLicenseRow>(rows));
            s.Enabled.Set(DropsLicenseLog.Enabled);
            s.Capacity.Set(500);
        });
    }

    [Zendazo.IntegrationMethod]
    public void Clear()
    {
        DropsLicenseLog.Clear();
        Refresh();
    }

    /// <summary>
    /// Appends "Z" without converting, so the value must already be UTC.
    /// </summary>
    private static string Stamp(System.DateTime utc)
        => utc.ToString("yyyy-MM-dd HH:mm:ss") + "Z";

    /// <summary>
    /// Truncates toward zero, so 1500.9 becomes "1500"; a missing value becomes an empty string.
    /// </summary>
    private static string Ms(double? v)
        => v.HasValue ? ((long)v.Value).ToString() : "";
}
