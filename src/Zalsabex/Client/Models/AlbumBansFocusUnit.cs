/*
 * Plain concrete IntFocusUnit; Clear resets the value to zero.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlbumBansFocusUnit : IntFocusUnit
    {
    }

}
