/*
 * Concrete IntFocusUnit with no additions; setting zero empties the unit.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AvailableFocusUnit : IntFocusUnit
    {
    }

}
