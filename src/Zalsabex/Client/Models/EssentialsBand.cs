namespace Zalsabex.Client.Models
{
    public static class EssentialsBand
    {
        /// <summary>
        /// Which look the backdrop has: Photo when there is one, otherwise Light or Dark after the app's theme.
        /// </summary>
        public static EssentialsBandLook Look(bool hasPhoto, bool lightTheme) => hasPhoto
            ? EssentialsBandLook.Photo
            : lightTheme ? EssentialsBandLook.Light : EssentialsBandLook.Dark;

        /// <summary>
        /// The band's background resource for a look.
        /// </summary>
        public static string Background(EssentialsBandLook look, bool classical) => look != EssentialsBandLook.Dark
            ? classical
                ? "essentials_band_page_classical"
                : "essentials_band_page"
            : "essentials_band_photo";

        /// <summary>
        /// The title's colour.
        /// </summary>
        public static string Title(EssentialsBandLook look) => look == EssentialsBandLook.Dark
            ? "#essentials-band-photo-text"
            : "#atom-grey4";

        /// <summary>
        /// The transport buttons' colour.
        /// </summary>
        public static string Emphasis(EssentialsBandLook look) => look == EssentialsBandLook.Dark
            ? "#essentials-band-photo-text"
            : "#atom-grey4";

        /// <summary>
        /// The subtitle's colour.
        /// </summary>
        public static string Subtitle(EssentialsBandLook look) => look == EssentialsBandLook.Dark
            ? "#essentials-band-photo-text"
            : "#70%atom-grey4";
    }
}
