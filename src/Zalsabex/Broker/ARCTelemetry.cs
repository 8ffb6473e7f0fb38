using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Zalsabex.Broker
{
    /// <summary>
    /// One play of a streamed track, as the mobile app reports it: when it ran, in what format, and
    /// which parts of the track were heard.
    /// </summary>
    public class ARCTelemetryData
    {
        public long TrackId { get; set; }
        public Sooid ProfileId { get; set; }
        public string Format { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime EndedAt { get; set; }
        public int Duration { get; set; }
        public List<ARCTelemetryRange> Ranges { get; set; } = new List<ARCTelemetryRange>();
    }

    public class ARCTelemetryRange
    {
        public int Start { get; set; }
        public int End { get; set; }
    }

    /// <summary>
    /// Sends play telemetry for the tracks whose tiny sooid type is in TrackSooidTypes.
    /// </summary>
    public abstract class ARCTelemetryReporter
    {
        public abstract byte[] TrackSooidTypes { get; }

        public abstract void ReportTelemetry(ARCTelemetryData data, ResultCallback cb_result);
    }

    /// <summary>
    /// Hands each report to the registered reporter for the track's sooid type; a track that no
    /// reporter takes fails with NotSupported.
    /// </summary>
    public class RootARCTelemetryReporter
    {
        readonly List<ARCTelemetryReporter> _reporters = new List<ARCTelemetryReporter>();

        public void Register(ARCTelemetryReporter reporter)
        {
            lock (_reporters)
                _reporters.Add(reporter);
        }

        public void ReportTelemetry(ARCTelemetryData data, ResultCallback cb_result)
        {
            byte type = TinySooid.GetType(data.TrackId);
            ARCTelemetryReporter reporter;
            lock (_reporters)
                reporter = _reporters.LastOrDefault(r => r.TrackSooidTypes.Contains(type));
            if (reporter == null)
            {
                cb_result(Status.NotSupported);
                return;
            }
            reporter.ReportTelemetry(data, cb_result);
        }
    }
}
