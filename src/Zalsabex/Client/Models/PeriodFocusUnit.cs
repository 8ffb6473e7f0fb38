/*
 * A string focus unit storing trimmed text; empty when null or "".
 */
namespace Zalsabex.Client.Models
{
    public class PeriodFocusUnit : StringFocusUnit
    {
    }
}
