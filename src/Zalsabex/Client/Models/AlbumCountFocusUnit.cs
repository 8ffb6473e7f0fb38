/*
 * An integer min/max range focus unit whose sign cannot be toggled.
 */
namespace Zalsabex.Client.Models
{
    public class AlbumCountFocusUnit : IntRangeFocusUnit
    {
        public AlbumCountFocusUnit()
        {
            CanToggle = false;
        }
    }
}
