/*
 * A text filter focus unit storing trimmed input, with toggling disabled.
 */
namespace Zalsabex.Client.Models
{
    public class WorkComposerFilterFocusUnit : StringFocusUnit
    {
        public WorkComposerFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
