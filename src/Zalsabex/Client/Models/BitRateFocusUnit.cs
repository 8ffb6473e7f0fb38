/*
 * An integer min/max range focus unit that cannot toggle its sign.
 */
namespace Zalsabex.Client.Models
{
    public class BitRateFocusUnit : IntRangeFocusUnit
    {
        public BitRateFocusUnit()
        {
            CanToggle = false;
        }
    }
}
