/*
 * A trimmed text filter focus unit whose sign toggling is off.
 */
namespace Zalsabex.Client.Models
{
    public class TrackTitleFilterFocusUnit : StringFocusUnit
    {
        public TrackTitleFilterFocusUnit()
        {
            CanToggle = false;
        }
    }

}
