/*
 * A performer focus unit that passes its PerformerLite straight to PerformerLiteFocusUnit.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlbumPerformerFocusUnit : PerformerLiteFocusUnit
    {
        public AlbumPerformerFocusUnit(PerformerLite t)
            : base(t)
        {
        }
    }

}
