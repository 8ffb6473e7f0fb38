/*
 * A text filter focus unit with toggling switched off; values are trimmed.
 */
namespace Zalsabex.Client.Models
{
    public class WorkInstrumentationFilterFocusUnit : StringFocusUnit
    {
        public WorkInstrumentationFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
