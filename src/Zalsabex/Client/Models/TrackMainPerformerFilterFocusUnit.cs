/*
 * A text filter focus unit, trimmed on set, that cannot toggle its sign.
 */
namespace Zalsabex.Client.Models
{
    public class TrackMainPerformerFilterFocusUnit : StringFocusUnit
    {
        public TrackMainPerformerFilterFocusUnit()
        {
            CanToggle = false;
        }
    }
}
