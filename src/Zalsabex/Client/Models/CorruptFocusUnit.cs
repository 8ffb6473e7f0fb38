/*
 * Concrete IntFocusUnit adding nothing; zero value counts as no criterion.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class CorruptFocusUnit : IntFocusUnit
    {
    }

}
