/*
 * A trimmed string filter focus unit whose sign cannot be toggled.
 */
namespace Zalsabex.Client.Models
{
    public class WorkFormFilterFocusUnit : StringFocusUnit
    {
        public WorkFormFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
