/*
 * A tag focus unit that passes its TagLite to TagFocusUnit unchanged.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class ComposerTagFocusUnit : TagFocusUnit
    {
        public ComposerTagFocusUnit(TagLite p)
            : base(p)
        {
        }
    }
}
