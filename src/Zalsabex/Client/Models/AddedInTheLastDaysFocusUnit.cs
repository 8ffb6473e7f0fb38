/*
 * Concrete integer focus unit with no added members; zero counts as empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AddedInTheLastDaysFocusUnit : IntFocusUnit
    {
    }

}
