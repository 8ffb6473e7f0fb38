/*
 * An integer min/max range focus unit with sign toggling turned off.
 */
namespace Zalsabex.Client.Models
{
    public class ImageCountFocusUnit : IntRangeFocusUnit
    {
        public ImageCountFocusUnit()
        {
            CanToggle = false;
        }
    }
}
