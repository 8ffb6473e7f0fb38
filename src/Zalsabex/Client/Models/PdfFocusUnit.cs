/*
 * Plain concrete IntFocusUnit; a zero value takes it out of its parent.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class PdfFocusUnit : IntFocusUnit
    {
    }

}
