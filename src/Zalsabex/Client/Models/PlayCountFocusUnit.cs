/*
 * An integer min/max range focus unit that cannot toggle its sign.
 */
namespace Zalsabex.Client.Models
{
    public class PlayCountFocusUnit : IntRangeFocusUnit
    {
        public PlayCountFocusUnit()
        {
            CanToggle = false;
        }
    }
}
