/*
 * An integer min/max range focus unit with toggling turned off.
 */
namespace Zalsabex.Client.Models
{
    public class PerformanceCountFocusUnit : IntRangeFocusUnit
    {
        public PerformanceCountFocusUnit()
        {
            CanToggle = false;
        }
    }
}
