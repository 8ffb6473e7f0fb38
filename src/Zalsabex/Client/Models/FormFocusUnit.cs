/*
 * A string focus unit whose value is trimmed; null or empty is unset.
 */
namespace Zalsabex.Client.Models
{
    public class FormFocusUnit : StringFocusUnit
    {
    }
}
