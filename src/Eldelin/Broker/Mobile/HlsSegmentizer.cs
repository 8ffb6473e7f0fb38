/*
 * Declares an internal, disposable encoder producing HLS segments, a target duration and extra
 * header lines.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Mobile;

namespace Eldelin.Broker.Mobile {
internal interface HlsSegmentizer : IDisposable
{
    double TargetDuration { get; }
    IList<HlsSegment> Segments { get; }
    IList<string> ExtraHeaderLines { get; }
    void Encode();
}

}
