/*
 * Holds the sort settings for performer queries. Clone returns a MemberwiseClone, so each property
 * value is copied field by field, and setting properties on the copy leaves the source unchanged.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class PerformerQueryOrdering
    {
        public PerformerOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }


        public bool OrderByLastFirstName { get; set; }
        public bool OrderComposersByLastFirstName { get; set; }
        public AlbumDatePreference AlbumDatePreference { get; set; }

        public PerformerQueryOrdering Clone()
        {
            return (PerformerQueryOrdering)MemberwiseClone();
        }
    }
}
