/*
 * Integer focus unit with no overrides; zero means the criterion is unset.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MQAFocusUnit : IntFocusUnit
    {
    }

}
