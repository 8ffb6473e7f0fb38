/*
 * Builds a TelemetryEvent from one listening report and hands it, with the caller's callback, to
 * the Zenvenex session held in the shared State. The login and user id checks come first, so
 * nothing is built for a refused report.
 */
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Zenvenex;

using Eldelin.Broker.Api;
using Eldelin.Broker.Zenvenex;
using Eldelin.Broker.Transport;

namespace Eldelin.Broker.Transport.Zenvenex
{
    /// <summary>
    /// Sends listening reports for Zenvenex tracks (type 221) to the service.
    /// </summary>
    public class ZenvenexARCTelemetryReporter : ARCTelemetryReporter
    {
        internal readonly State _state;

        public ZenvenexARCTelemetryReporter(State state) : base()
        {
            _state = state;
        }

        /// <summary>
        /// A new array is built on every get, so a caller that changes the returned array does not
        /// change what later callers see.
        /// </summary>
        public override byte[] TrackSooidTypes
        {
            get { return new byte[] { 221 }; }
        }

        public override void ReportTelemetry(ARCTelemetryData data, ResultCallback cb_result)
        {
            var zenvenex = _state.Zenvenex;
            // Without a login or a user id, the report is refused with NotLoggedIn and nothing is
            // sent.
            if (zenvenex == null || !zenvenex.IsLoggedIn)
            {
                cb_result(Status.NotLoggedIn);
                return;
            }

            var userId = zenvenex.GetUserId();
            if (userId == null)
            {
                cb_result(Status.NotLoggedIn);
                return;
            }

            var trackId = TinySooid.Get(data.TrackId);

            // A null Ranges list becomes an empty list, never null; each range's Start and End are
            // copied into a new TelemetryRange. The track id goes in as the StringData of the
            // TinySooid.
            var telemetryEvent = new TelemetryEvent
            {
                UserId = userId,
                Format = data.Format,
                TrackId = trackId.StringData,
                StartedAt = data.StartedAt,
                EndedAt = data.EndedAt,
                Duration = data.Duration,
                Ranges = data.Ranges?.Select(r => new TelemetryRange { Start = r.Start, End = r.End })?.ToList()
                            ?? new List<TelemetryRange>()
            };

            // cb_result is passed on, so the final status comes from SendARCTelemetry; this method
            // does not call it again.
            zenvenex.SendARCTelemetry(telemetryEvent, cb_result);
        }
    }
}
