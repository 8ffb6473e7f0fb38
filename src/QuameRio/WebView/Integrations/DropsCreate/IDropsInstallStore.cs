namespace QuameRio.WebView.Integrations.DropsCreate
{
    /// <summary>
    /// Which repository profiles the signed-in user has marked installed.
    /// </summary>
    public interface IDropsInstallStore
    {
        /// <summary>
        /// Answers per profile id for the signed-in user only; an id never set reads through
        /// whatever the store defaults to.
        /// </summary>
        bool IsInstalled(string profileId);
        /// <summary>
        /// Passing false records removal, so one call both marks and unmarks a profile.
        /// </summary>
        void SetInstalled(string profileId, bool installed);
    }
}
