/*
 * A performer-valued focus unit that only forwards its PerformerLite to the base constructor.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlbumComposerFocusUnit : PerformerLiteFocusUnit
    {
        public AlbumComposerFocusUnit(PerformerLite t)
            : base(t)
        {
        }
    }

}
