/*
 * Integer focus unit with IntFocusUnit behaviour only; zero means no criterion.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlbumPicksFocusUnit : IntFocusUnit
    {
    }

}
