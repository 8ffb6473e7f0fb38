/*
 * A text focus unit whose value is trimmed; null or empty is empty.
 */
namespace Zalsabex.Client.Models
{
    public class CountryFocusUnit : StringFocusUnit
    {
    }
}
