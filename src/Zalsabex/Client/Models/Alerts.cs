/*
 * Keeps a queue of broker alerts, shows them one at a time and raises events as the queue changes.
 * Alerts enter through ev_add, which filters, dedupes, replaces or appends them. Only the head of
 * the queue has a dwell timer, and ev_timeout and DismissAlert re-arm that timer for each new
 * head.
 */
namespace Zalsabex.Client.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Zalsabex.Broker.Api;

	public class Alerts : IDataSource
	{
		Zalsabex.Client.RootBase _root;

		List<Alert> _list = new List<Alert>();

		public Alerts( Zalsabex.Client.RootBase root ) { _root = root; }

		public void Init()
		{
			// The local broker is subscribed once here and never unsubscribed. The remote broker
			// is added only when it is a separate object, so no alert is handled twice.
			_root.LocalBroker.AlertIssued += ev_add;
			if( _root.Broker != null && _root.Broker != _root.LocalBroker )
			{
				_root.Broker.AlertIssued += ev_add;
			}
			_root.BrokerChanged += ev_broker_changed;
		}

		void ev_broker_changed( Broker oldbroker, Broker newbroker )
		{
			// Skipping LocalBroker on both sides leaves its subscription from Init intact when the
			// active broker switches to or from it.
			if( oldbroker != null && oldbroker != _root.LocalBroker )
			{
				oldbroker.AlertIssued -= ev_add;
			}
			if( newbroker != null && newbroker != _root.LocalBroker )
			{
				newbroker.AlertIssued += ev_add;
			}
		}

		void ev_add( Broker broker, Zalsabex.Broker.Api.Alert alert )
		{
			Eldelin.Debug.WriteInfo( "Alert: " + alert.Sender + ": " + alert.TextKey );

			// An alert tied to a zone is kept only while that zone is current; with no current
			// zone it is always dropped.
			if( alert.ZoneId != null )
			{
				if( _root.Zones.CurrentZone?.ZoneId != alert.ZoneId )
				{
					return;
				}
			}

			for( int i = 0; i < _list.Count; i++ )
			{
				// An alert that matches an entry in sender, text, type and subject is ignored,
				// even if its id differs.
				if( _list[i].Sender == alert.Sender &&
						_list[i].Text == alert.TextKey &&
						_list[i].Type == alert.Type &&
						AlertIdentity.SameSubject( _list[i].Parameters, alert.TextParameters ) )
				{
					return;
				}

				if( _list[i].AlertId == alert.AlertId )
				{
					// A new wrapper replaces the old one, so a timer still pending for the old
					// head fails the reference check in ev_timeout and the timer armed below takes
					// over.
					_list[i] = new Alert( alert );
					if( Changed != null ) Changed( this );
					if( i == 0 )
					{
						checktimer();

						if( AlertAdded != null ) AlertAdded( this, _list[i] );
					}
					return;
				}
			}

			var a = new Alert( alert );
			_list.Add( a );

			_ReportShown( alert );

			// AlertAdded and the timer fire only when the alert lands in an empty list. A later
			// entry waits until the head leaves.
			if( _list.Count == 1 )
			{
				if( AlertAdded != null ) AlertAdded( this, a );
				checktimer();
			}

			if( Changed != null ) Changed( this );
		}

		void _ReportShown( Zalsabex.Broker.Api.Alert alert )
		{
			var mapping = ErrorCatalog.ResolveBrokerAlert(
				alert.TextKey, alert.Type == Zalsabex.Broker.Api.AlertType.Error );
			if( mapping == null ) return;
			_root.Analytics?.ReportError( mapping.Value.ErrorId, "toast", detail: mapping.Value.LegacyText );
		}

		void checktimer()
		{
			if( _list.Count == 0 ) return;

			var a = _list[0];
			// The timer captures this exact object, and ev_timeout compares by reference, so any
			// later change of head turns this timer into a no-op.
			Zalsabex.CallingThread.Current.AddOneShotTimer( AlertDwell.For( a.Text ), delegate { ev_timeout( a ); } );
		}

		void ev_timeout( Alert a )
		{
			if( _list.Count == 0 ) return;
			if( _list[0] != a ) return;

			_list.RemoveAt( 0 );

			if( Changed != null ) Changed( this );
			if( AlertDismissed != null ) AlertDismissed( this, a );

			checktimer();
		}

		public void DismissAlert( Alert a )
		{
			if( _list.Count == 0 ) return;

			// Removing the head re-arms the timer for the new head; removing any other entry
			// leaves the running timer alone.
			if( _list[0] == a )
			{
				_list.Remove( a );
				checktimer();
			}
			else
			{
				_list.Remove( a );
			}

			if( Changed != null ) Changed( this );
			if( AlertDismissed != null ) AlertDismissed( this, a );
		}

		public void DismissAnsweredByEnable( bool succeeded, string ipaddress, params string[] names )
		{
			// The list is copied first because DismissAlert edits it during the loop.
			foreach( Alert a in AlertIdentity.DismissedByEnable( succeeded, _list.ToArray(), al => al.Text, al => al.Parameters, ipaddress, names ) )
			{
				DismissAlert( a );
			}
		}

		public int CurrentDwellMs {
			get {
				// An empty list falls back to 4000 ms.
				return( _list.Count == 0 ) ? 4000 : AlertDwell.For( _list[0].Text );
			}
		}

		public System.Guid Generate
		(
			System.Guid? id, string sender, string text, bool wait_until_idle
		)
		{
			return Generate( id, sender, text, wait_until_idle, null );
		}

		public System.Guid Generate
		(
			System.Guid? id, string sender, string text, bool wait_until_idle, string error_id
		)
		{
			// A missing id gets a fresh Guid, which is also returned to the caller.
			if( id == null ) id = System.Guid.NewGuid();

			if( error_id != null ) _root.Analytics?.ReportError( error_id, "toast" );

			_root.LocalBroker.Alert( new Zalsabex.Broker.Api.Alert( new Sooid( (byte)11, id.Value ), AlertType.Info, sender, text, null, null, wait_until_idle ) );
			return id.Value;
		}

		public event AlertChangedHandler AlertAdded;
		public event AlertChangedHandler AlertDismissed;
		public event DataSourceChangedDelegate Changed;
		public delegate void AlertChangedHandler( Alerts o, Alert a );

		object IDataSource.this[int idx] {
			get { return _list[idx]; }
		}

		public Alert this[int idx] {
			get { return _list[idx]; }
		}

		public int Count {
			get { return _list.Count; }
		}
	}

	public class Alert
	{
		Zalsabex.Broker.Api.Alert _a;

		System.DateTime _timeadded;

		public Alert( Zalsabex.Broker.Api.Alert a )
		{
			_a = a;
			// Local time of wrapping; a replacement in ev_add creates a new wrapper and so resets
			// this time.
			_timeadded = System.DateTime.Now;
		}

		public Sooid AlertId {
			get { return _a.AlertId; }
		}

		public System.DateTime TimeAdded {
			get { return _timeadded; }
		}

		public string Sender {
			get { return _a.Sender; }
		}

		public string Text {
			get { return _a.TextKey; }
		}

		public Zalsabex.Broker.Api.AlertType Type {
			get { return _a.Type; }
		}

		public System.Collections.Generic.IDictionary<string, string> Parameters {
			get { return _a.TextParameters; }
		}

		public string subscript_get( string key )
		{
			string value;
			// A missing key yields null rather than an exception.
			return _a.TextParameters.TryGetValue( key, out value ) ? value : null;
		}
	}
}
