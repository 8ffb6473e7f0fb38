/*
 * A date-range focus unit using DateFocusUnit's min/max behaviour as is.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class PlayDateTimeFocusUnit : DateFocusUnit
    {
    }
}
