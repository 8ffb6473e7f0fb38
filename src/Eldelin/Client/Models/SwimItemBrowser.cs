using System.Linq;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Client.Models
{
	/// <summary>
	/// A browser over a fixed query of transport items; removal is passed on to the swim, not done
	/// here.
	/// </summary>
	public class SwimItemBrowser : Browser<TransportItem, object>
	{
		private Query<TransportItem> _q;
		private Swim                 _swim;

		/// <summary>
		/// Constructor given a swim instance and a query
		/// </summary>
		public SwimItemBrowser( RootBase root, Swim swim, Query<TransportItem> query ) : base( root )
		{
			_swim = swim;
			_q    = query;

			// Refresh runs here, after both fields are set, because the query method reads _q.
			Refresh();
		}
	

		/// <summary>
		/// Return a callback for initially querying the broker
		/// </summary>
		protected override QueryMethodDelegate QueryMethod
		{
		  get
		  {
			return (ResultCallback <Query <TransportItem>> cb) =>
			{
			  // The query is built by the caller, so the broker is never called and the callback
			  // is only ever given that query.
			  cb (new Result <Query <TransportItem>> (_q));
			};
		  }
		}


		/// <summary>
		/// Return null, no default focus is requested
		/// </summary>
		protected override object CreateDefaultFocusRequest()
		{
		  return null;
		}


		public void method_remove_selected_items()
		{
		  // The selection is copied to an array first, so the swim receives a snapshot and not a
		  // live sequence.
		  _swim.RemoveItems(SelectedItems.ToArray());
		}
	}
}
