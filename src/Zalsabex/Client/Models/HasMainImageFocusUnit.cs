/*
 * Concrete IntFocusUnit adding nothing; the value 0 counts as empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class HasMainImageFocusUnit : IntFocusUnit
    {
    }

}
