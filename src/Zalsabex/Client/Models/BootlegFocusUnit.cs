/*
 * Concrete IntFocusUnit without extra members; zero value is treated as empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class BootlegFocusUnit : IntFocusUnit
    {
    }
}
