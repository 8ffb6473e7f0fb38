/*
 * Analytics bits for debug logging of reported events and for v2 events, both off by default and
 * declared as default-implemented interface properties.
 */
using Zalsabex;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    [BitGroup("zalsabex.analytics")]
    public interface IAnalyticsBits : ITypedBitGroup
    {
        [Bit("Write a log line for each analytics event that is reported, so QA can watch the events on any build. The value is read for each report, so a change needs no restart.")]
        bool DebugEvents => false;

        [Bit("[INFERRED] Send the v2 analytics events. When it is off, the core opens no analytics contexts and reports no v2 events, and the client drops each event that is marked for v2.")]
        bool V2Enabled => false;
    }
}
