/*
 * Integer focus unit using IntFocusUnit unchanged; Clear resets to zero.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class HasLyricsFocusUnit : IntFocusUnit
    {
    }

}
