/*
 * Shows a fixed query of transport items belonging to a swim, with no broker call and no focus. It
 * can remove the selected items from that swim.
 */
namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using System.Linq;
    using Base;

    public class SwimItemBrowser : Browser<TransportItem, object>
    {
        private Query<TransportItem> _q;
        private Swim _swim;

        public SwimItemBrowser (RootBase root, Swim swim, Query<TransportItem> query) : base (root)
        {
            _swim = swim;
            _q = query;
            // Refresh runs only after both fields are set, because the query delegate reads _q.
            Refresh();
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get {
                return (cb
                ) =>
                {
                    // Hands back the stored query as a result without checking broker state.
                    cb(new Result<Query<TransportItem>>(_q));
                };
            }
        }

        protected override object CreateDefaultFocusRequest()
        {
            return null;
        }
    
        
        public void method_remove_selected_items()
        {
            // ToArray passes the selection as an array snapshot.
            _swim.RemoveItems(SelectedItems.ToArray());
        }
    }
}
