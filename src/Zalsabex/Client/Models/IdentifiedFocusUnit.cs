/*
 * Integer focus unit with no overrides; a zero value makes it empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class IdentifiedFocusUnit : IntFocusUnit
    {
    }

}
