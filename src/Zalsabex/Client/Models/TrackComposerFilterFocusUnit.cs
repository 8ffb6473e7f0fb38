/*
 * A trimmed text filter focus unit with toggling disabled.
 */
namespace Zalsabex.Client.Models
{
    public class TrackComposerFilterFocusUnit : StringFocusUnit
    {
        public TrackComposerFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
