/*
 * A string focus unit holding trimmed text; empty when null or "".
 */
namespace Zalsabex.Client.Models
{
    public class DeathPlaceFocusUnit : StringFocusUnit
    {
    }
}
