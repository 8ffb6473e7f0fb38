/*
 * Integer focus unit with no added members; zero means unset.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class PerformerBansFocusUnit : IntFocusUnit
    {
    }

}
