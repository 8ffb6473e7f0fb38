/*
 * A trimmed text filter focus unit that cannot toggle its sign.
 */
namespace Zalsabex.Client.Models
{
    public class WorkPeriodFilterFocusUnit : StringFocusUnit
    {
        public WorkPeriodFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
