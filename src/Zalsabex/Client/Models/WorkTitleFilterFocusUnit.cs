/*
 * A string filter focus unit, trimmed on set, with toggling disabled.
 */
namespace Zalsabex.Client.Models
{
    public class WorkTitleFilterFocusUnit : StringFocusUnit
    {
        public WorkTitleFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
