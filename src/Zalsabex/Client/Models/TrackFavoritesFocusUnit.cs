/*
 * Plain integer focus unit; a value of zero means unset.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class TrackFavoritesFocusUnit : IntFocusUnit
    {
    }

}
