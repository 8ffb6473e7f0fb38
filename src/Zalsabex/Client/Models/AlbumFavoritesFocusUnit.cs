/*
 * Concrete IntFocusUnit with no extra behaviour; zero value makes it empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlbumFavoritesFocusUnit : IntFocusUnit
    {
    }

}
