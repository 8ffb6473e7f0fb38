/*
 * An integer min/max range focus unit whose sign cannot be toggled.
 */
namespace Zalsabex.Client.Models
{
    public class MediaCountFocusUnit : IntRangeFocusUnit
    {
        public MediaCountFocusUnit()
        {
            CanToggle = false;
        }
    }
}
