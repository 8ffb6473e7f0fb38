/*
 * Integer focus unit inheriting everything from IntFocusUnit; zero means unset.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class CompilationFocusUnit : IntFocusUnit
    {
    }
}
