/*
 * Integer focus unit using IntFocusUnit as is; a zero value means unset.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AdditionalImagesFocusUnit : IntFocusUnit
    {
    }

}
