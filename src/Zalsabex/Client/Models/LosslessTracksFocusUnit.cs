/*
 * Concrete IntFocusUnit with no additions; a zero value counts as empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class LosslessTracksFocusUnit : IntFocusUnit
    {
    }

}
