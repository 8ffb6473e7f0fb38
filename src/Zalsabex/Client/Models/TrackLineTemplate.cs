/*
 * Maps a row's line type and title number to a template name.
 */
namespace Zalsabex.Client.Models
{
    public static class TrackLineTemplate
    {
        public const string Track = "trackline";
        public const string DiscHeader = "discheader";

        public static string For(string linetype, int mediatitlenumber)
        {
            // A MediaTitle row numbered 0 still gets the track line.
            if (linetype == "MediaTitle" && mediatitlenumber > 0)
                return DiscHeader;
            return Track;
        }
    }
}
