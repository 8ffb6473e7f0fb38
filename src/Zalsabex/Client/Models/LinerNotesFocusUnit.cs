/*
 * Concrete IntFocusUnit with no added members; zero counts as empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class LinerNotesFocusUnit : IntFocusUnit
    {
    }

}
