/*
 * Concrete IntFocusUnit with no additions; a zero value empties it.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class HasDateFocusUnit : IntFocusUnit
    {
    }

}
