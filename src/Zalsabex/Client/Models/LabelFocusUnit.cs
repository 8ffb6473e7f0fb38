/*
 * A text focus unit storing trimmed input; empty when null or "".
 */
namespace Zalsabex.Client.Models
{
    public class LabelFocusUnit : StringFocusUnit
    {
    }
}
