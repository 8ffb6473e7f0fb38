/*
 * A text filter focus unit, trimmed on set, with toggling disabled.
 */
namespace Zalsabex.Client.Models
{
    public class AlbumTitleFilterFocusUnit : StringFocusUnit
    {
        public AlbumTitleFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
