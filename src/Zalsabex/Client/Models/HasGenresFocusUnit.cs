/*
 * Plain integer focus unit; zero means no criterion is set.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class HasGenresFocusUnit : IntFocusUnit
    {
    }

}
