/*
 * A trimmed text filter focus unit whose sign toggling is switched off.
 */
namespace Zalsabex.Client.Models
{
    public class AlbumPerformedByFilterFocusUnit : StringFocusUnit
    {
        public AlbumPerformedByFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
