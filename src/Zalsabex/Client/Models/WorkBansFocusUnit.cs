/*
 * Concrete IntFocusUnit adding nothing; a zero value empties it.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class WorkBansFocusUnit : IntFocusUnit
    {
    }

}
