/*
 * A date-range focus unit that keeps DateFocusUnit's min/max behaviour unchanged.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class ImportDateFocusUnit : DateFocusUnit
    {
    }

}
