/*
 * Plain integer focus unit; Clear sets its value back to zero.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class LossyTracksFocusUnit : IntFocusUnit
    {
    }

}
