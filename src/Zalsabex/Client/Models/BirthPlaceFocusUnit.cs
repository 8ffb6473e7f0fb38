/*
 * A string focus unit storing trimmed text; null or empty means unset.
 */
namespace Zalsabex.Client.Models
{
    public class BirthPlaceFocusUnit : StringFocusUnit
    {
    }
}
