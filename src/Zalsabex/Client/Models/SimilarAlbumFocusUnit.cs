/*
 * An album focus unit tied to one AlbumLite, with sign toggling turned off.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class SimilarAlbumFocusUnit : AlbumLiteFocusUnit
    {
        public SimilarAlbumFocusUnit(AlbumLite t)
            : base(t)
        {
            CanToggle = false;
        }
    }

}
