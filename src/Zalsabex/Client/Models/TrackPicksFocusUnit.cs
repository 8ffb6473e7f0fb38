/*
 * Integer focus unit with no overrides; Clear resets its value to zero.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class TrackPicksFocusUnit : IntFocusUnit
    {
    }

}
