/*
 * A string focus unit with trimmed text; null or empty means unset.
 */
namespace Zalsabex.Client.Models
{
    public class InstrumentationFocusUnit : StringFocusUnit
    {
    }
}
