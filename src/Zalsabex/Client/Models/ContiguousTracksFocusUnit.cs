/*
 * Integer focus unit with no overrides; a value of zero empties it.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class ContiguousTracksFocusUnit : IntFocusUnit
    {
    }

}
