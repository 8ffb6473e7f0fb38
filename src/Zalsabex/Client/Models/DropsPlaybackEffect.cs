namespace Zalsabex.Client.Models
{

    /// <summary>An intent the playback policy returns for the view model to carry out.</summary>
    public readonly record struct DropsPlaybackEffect(
        DropsPlaybackEffectKind Kind,
        int Index = -1,
        int Generation = 0,
        long PlayedMs = 0)
    {
        /// <summary>
        /// The default value: Index -1, Generation 0, PlayedMs 0, with Kind at its default.
        /// </summary>
        public static readonly DropsPlaybackEffect None;
    }
}
