/*
 * A trimmed text filter focus unit that cannot toggle its sign.
 */
namespace Zalsabex.Client.Models
{
    public class FilterFocusUnit : StringFocusUnit
    {
        public FilterFocusUnit()
        {
            CanToggle = false;
        }
    }

}
