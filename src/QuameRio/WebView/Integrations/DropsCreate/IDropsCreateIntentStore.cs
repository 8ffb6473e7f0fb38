namespace QuameRio.WebView.Integrations.DropsCreate
{
    /// <summary>
    /// What the create page's own buttons leave behind, for every selection gesture that asks after
    /// it later.
    /// </summary>
    public interface IDropsCreateIntentStore
    {
        /// <summary>
        /// Records a track the create page's buttons chose, so a later selection gesture can ask
        /// after it.
        /// </summary>
        void NoteIntent(string zalsabexTrackId);
        /// <summary>
        /// Leaves a close request behind rather than closing directly.
        /// </summary>
        void RequestClose();
    }
}
