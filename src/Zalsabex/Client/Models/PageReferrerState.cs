namespace Zalsabex.Client.Models;

/// <summary>
/// Analytics page/element referrer bookkeeping for the main window: the current
/// page's controls-screen type and ID, and the previous page, the destination of
/// the most recent navigation, and the most recently pressed element.
/// </summary>
/// <remarks>Analytics bookkeeping; not part of the page record.</remarks>
internal sealed class PageReferrerState
{
    internal string? CurrentPageType;
    internal object? CurrentPageId;
    internal string? PrevPageType;
    internal string? PrevElementType;
    internal string? NavElementType;
    internal string? LastElementType;
    internal string? PrevAnalyticsId;
    internal string? NavAnalyticsId;
    internal string? LastAnalyticsId;

    /// <summary>
    /// Records a navigation. Restoring a back-forward history entry fires a page
    /// change but is neither a navigation nor an element press, so those fields
    /// hold across it; a normal navigation rolls them into the prev slot first.
    /// </summary>
    internal void SetCurrentPage(string? pageType, object? pageId, bool restoring)
    {
        // Order matters: the prev slots must take the old values before the nav and last fields
        // are cleared.
        if (!restoring)
        {
            PrevPageType = CurrentPageType;
            // The previous element is the one that triggered this navigation (Nav), not the last
            // one pressed.
            PrevElementType = NavElementType;
            PrevAnalyticsId = NavAnalyticsId;
            NavElementType = null;
            LastElementType = null;
            NavAnalyticsId = null;
            LastAnalyticsId = null;
        }
        // Page type and ID always update, on restore too, so the current page follows history
        // entries.
        CurrentPageType = pageType;
        CurrentPageId = pageId;
    }
}
