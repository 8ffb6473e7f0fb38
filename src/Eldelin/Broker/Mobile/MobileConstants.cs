/*
 * Caps mobile carousels at 18 tiles and sections at 5 tracks.
 */
namespace Eldelin.Broker.Mobile
{
    internal static class MobileConstants
    {
        public const int CarouselMaxTileCount = 18;
        public const int SectionMaxTrackCount = 5;
    }
}
