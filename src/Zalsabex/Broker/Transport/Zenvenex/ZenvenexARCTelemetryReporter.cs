/*
 * Builds a listening report from the playback data and sends it through the Zenvenex module. Calls
 * made without a login are refused.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Zenvenex;
using Zalsabex.Zenvenex;

#nullable disable

namespace Zalsabex.Broker.Transport.Zenvenex;

/// <summary>
/// Sends listening reports for Zenvenex tracks of id type 221.
/// </summary>
public class ZenvenexARCTelemetryReporter : ARCTelemetryReporter
{
    internal readonly State _state;

    public ZenvenexARCTelemetryReporter( State state )
    {
        _state = state;
    }

    public override byte[] TrackSooidTypes => new byte[] { 221 };

    public override void ReportTelemetry( ARCTelemetryData data, ResultCallback cb_result )
    {
        var zenvenex = _state.Zenvenex;
        // A missing module, a logged-out session and a null user id all end with NotLoggedIn, and
        // nothing is sent.
        if ( zenvenex == null || !zenvenex.IsLoggedIn )
        {
            cb_result( Status.NotLoggedIn );
            return;
        }

        string userId = zenvenex.GetUserId();
        if ( userId == null )
        {
            cb_result( Status.NotLoggedIn );
            return;
        }

        // The report names the track by its string data, not by the numeric id.
        var tid = TinySooid.Get( data.TrackId );

        // Null Ranges become an empty list, so the event always carries a list.
        TelemetryEvent evt = new TelemetryEvent
        {
            UserId = userId,
            Format = data.Format,
            TrackId = tid.StringData,
            StartedAt = data.StartedAt,
            EndedAt = data.EndedAt,
            Duration = data.Duration,
            Ranges = data.Ranges?.Select( r => new TelemetryRange
            {
                Start = r.Start, End = r.End
            } ).ToList() ?? new List<TelemetryRange>()
        };

        // cb_result is handed on, so the send's own outcome reaches the caller.
        zenvenex.SendARCTelemetry( evt, cb_result );
    }
}
