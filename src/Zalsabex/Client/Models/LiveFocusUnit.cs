/*
 * Plain integer focus unit; setting the value to 0 empties it.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class LiveFocusUnit : IntFocusUnit
    {
    }

}
