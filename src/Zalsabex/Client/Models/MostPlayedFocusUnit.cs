/*
 * Concrete IntFocusUnit adding nothing; a value of zero empties it.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MostPlayedFocusUnit : IntFocusUnit
    {
    }

}
