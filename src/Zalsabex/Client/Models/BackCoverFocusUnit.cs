/*
 * Plain integer focus unit; Value 0 takes it out of its parent.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class BackCoverFocusUnit : IntFocusUnit
    {
    }

}
