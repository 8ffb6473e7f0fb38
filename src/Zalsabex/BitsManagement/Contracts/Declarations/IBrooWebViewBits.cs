/*
 * Declares diagnostic switches and one timing value for hosted web views as a typed bit group
 * under the zalsabex.broo prefix. The property bodies give the defaults: every diagnostic switch
 * is off, and the bring-up idle limit is 3,000 ms, with its unit and allowed range declared in
 * attributes.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Diagnostic and timing settings for hosted web views.
/// </summary>
[BitGroup("zalsabex.broo")]
public interface IBrooWebViewBits : ITypedBitGroup
{
    [Bit("Draw the step trace of the bring-up watchdog on the hosted surface, for a person who watches a load. The one-line trace always goes to the log.")]
    public bool WebviewBringupTrace => false;

    [Bit("Copy the console output of a hosted web page into the Zalsabex log. The page belongs to a third party, so its output stays out of a listener's log unless this bit is on.")]
    public bool WebviewConsole => false;

    [Bit("Add the chatty console levels to the page console output in the Zalsabex log. Errors and warnings alone often do not explain a page failure, because the line that explains it is often a console.log.")]
    public bool WebviewConsoleVerbose => false;

    [Bit("Log a [uiperf] line for each burst of UI activity: the frame interval, the update and render time, the UI-thread allocation for each frame, the batches and the GC counts.")]
    public bool UiPerf => false;

    /// <summary>
    /// The default of 3_000 ms is 3 seconds. The clamp allows 0 but no negative value.
    /// </summary>
    [Bit("How long one step of a web view bring-up can stay quiet before the load is declared stuck. It applies to each hosted surface, not only to Drops. A value set in Settings > Dev overrides the bit.")]
    [Unit("ms")]
    [Clamp(0, int.MaxValue)]
    public int WebviewBringupIdleMs => 3_000;
}
