namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Decides whether a planned playlist action exposes a row.
    /// </summary>
    internal static class PlaylistImproverRows
    {
        /// <summary>
        /// A duplicate removal exposes a row when it has no new item; every other type exposes one
        /// only when it has a new item.
        /// </summary>
        public static bool IsExposedRow(string improverType, bool hasNewItem)
        {
            return improverType == "RemoveDuplicates"
                ? !hasNewItem
                : hasNewItem;
        }
    }
}
