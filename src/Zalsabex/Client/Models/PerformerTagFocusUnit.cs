/*
 * A tag focus unit that forwards its TagLite to TagFocusUnit unchanged.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class PerformerTagFocusUnit : TagFocusUnit
    {
        public PerformerTagFocusUnit(TagLite p)
            : base(p)
        {
        }
    }
}
