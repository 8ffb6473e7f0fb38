/*
 * Plain concrete IntFocusUnit; its Clear sets the value back to zero.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class ComposerExportableFocusUnit : IntFocusUnit
    {
    }

}
