/*
 * Integer focus unit inheriting IntFocusUnit unchanged; zero means no criterion.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class LocalTracksFocusUnit : IntFocusUnit
    {
    }

}
