using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// Extra layer on top of Performer, that handles additional
	/// methods of the client and exceptions.
	/// </summary>
	public class PerformerDetail
	{
		#region fields
		/// <summary>
		/// Current root
		/// </summary>
		private readonly RootBase _root;
		/// <summary>
		/// Current performer
		/// </summary>
		private Performer _performer;
		/// <summary>
		/// True if the performer was deleted.
		/// </summary>
		private bool _deleted;
		/// <summary>
		/// True if the performer is loaded.
		/// </summary>
		private bool _isloaded;
		/// <summary>
		/// True if we load performer in basic mode.
		/// </summary>
		private bool _basic;
		/// <summary>
		/// Function of app to be called if this performer become deleted.
		/// </summary>
		private Action<PerformerBase> _replacedcb;
		/// <summary>
		/// True if lazy work was done.
		/// </summary>
		private bool _lazyworkdone;
		/// <summary>
		/// This function will be called when lazy network done.
		/// </summary>
		private Action _lazyhandler;
		/// <summary>
		/// Order of Albums 
		/// </summary>
		private OrderingDirection _direction = OrderingDirection.Descending;
		/// <summary>
		/// Preference for album dates.
		/// </summary>
		private AlbumDatePreference _datepref;
		#endregion
		#region constructors
		/// <summary>
		/// Create a new performer detail.
		/// </summary>
		/// <param name="root">Root object</param>
		/// <param name="basic">If true, than only load basic information about the performer (name, id, title, type).</param>
		public PerformerDetail(RootBase root, bool basic = false)
		{
			// Basic mode is fixed for the lifetime of this detail; every later method_load uses
			// the same mode.
			_root = root;
			_basic = basic;
		}
		#endregion

		#region method_register_lazy_handler
		/// <summary>
		/// Register lazy handler for performer detail.
		/// </summary>
		/// <param name="cb"></param>
		public void method_register_lazy_handler(Action cb)
		{
			_lazyhandler = cb;
		}
		#endregion
		#region method_load
		/// <summary>
		/// Load the performer detail.
		/// </summary>
		/// <param name="perf"></param>
		public void method_load(PerformerBase perf, Action<string, string> cb, Action<PerformerBase> replacedcb)
		{
			// Flags are reset before the request so the interface never shows the previous
			// performer as loaded or deleted while the new one is fetched.
			_deleted = false;
			_isloaded = false;
			_lazyworkdone = false;

			if (_performer != null)
			{
				_performer.Deleted -= ev_deleted;
				_performer.Changed -= ev_lazy_changed;
				_performer.Destroy();
				_performer = null;
			}

			// Stored before the null check, so even a rejected call replaces the callback of an
			// earlier load.
			_replacedcb = replacedcb;
			// A null performer is reported through the callback rather than thrown, with no id.
			if (perf == null)
			{
				cb(Base.Status.InvalidArgument, null);
				return;
			}

			if (_basic)
			{
				_root.Broker.Library.GetPerformer(perf, GetPerformerMode.Basic,
				                                  res => ev_result(res, cb));
			}
			else
			{
				_root.Broker.Library.GetPerformer(perf, res => ev_result(res, cb));
			}

			// Raised right away so the interface can show the loading state; a second notify
			// follows when the result arrives.
			_root.NotifyChanged(this);
		}
		#endregion
		#region ev_result
		/// <summary>
		/// Called when network operation finished...
		/// </summary>
		/// <param name="result"></param>
		private void ev_result(Base.Result<Performer> result, Action<string, string> cb)
		{
			// A success without a value is treated like a failure, so cb always gets either a
			// valid id or null.
			if (result.IsSuccess && result.Value != null)
			{
				Performer p = result.Value;

				_performer = p;
				// Subscribed before anything else is published, so a deletion arriving during the
				// callbacks below is still caught.
				p.Deleted += ev_deleted;

				bool raise_lazy_event = false;
				// check if we have to register lazy mode
				if (!p.IsLoading)
				{
					_lazyworkdone = true;
					raise_lazy_event = true;
				}
				else
				{
					p.Changed += ev_lazy_changed;
				}

				// Marked loaded only after _performer is set, so property_is_loaded true always
				// implies property_performer is available.
				_isloaded = true;

				_root.NotifyChanged(this);

				// The id handed to cb is the persistent performer id as binary, encoded in Base64.
				cb(result.Status, Convert.ToBase64String(p.PersistentPerformerId.ToBinary()));

				// Raised after cb so the caller has seen the id before lazy work is reported.
				if (raise_lazy_event && _lazyhandler != null)
					_lazyhandler();
			}
			else
			{
				cb(result.Status, null);
			}
		}
		#endregion
		#region ev_deleted
		/// <summary>
		/// Called when the performer has been deleted.
		/// </summary>
		/// <param name="perf"></param>
		/// <param name="newobj"></param>
		private void ev_deleted(Performer perf, PerformerBase newobj)
		{
			// Deletion does not clear _performer or _isloaded; the interface reads
			// property_deleted to tell the states apart.
			_deleted = true;

			_root.NotifyChanged(this);

			// if we have an updated performer, replace
			if (newobj != null && _replacedcb != null)
				_replacedcb(newobj);
		}
		#endregion
		#region ev_lazy_changed
		/// <summary>
		/// We call this function only once when performer no longer loads. 
		/// </summary>
		/// <param name="performer"></param>
		private void ev_lazy_changed(PerformerLite performer)
		{
			// Changed can fire many times; _lazyworkdone makes the handler run only once per load.
			if (!_lazyworkdone && !_performer.IsLoading)
			{
				_lazyworkdone = true;
				if (_lazyhandler != null)
					_lazyhandler();
			}
		}
		#endregion
		#region method_discard
		/// <summary>
		/// Discard the performer detail.
		/// </summary>
		public void method_discard()
		{
			// Both handlers are removed before Destroy so no event reaches this detail after it is
			// discarded.
			if (_performer != null)
			{
				_performer.Deleted -= ev_deleted;
				_performer.Changed -= ev_lazy_changed;
				_performer.Destroy();
				_performer = null;
			}

			// Direction and date preference are kept, so they survive a discard and reload.
			_replacedcb = null;
			_lazyhandler = null;
			_isloaded = false;
		}
		#endregion

		#region properties
		/// <summary>
		/// Ordering direction for performer.
		/// </summary>
		public OrderingDirection property_albums_direction
		{
			get { return _direction; }
			set { _direction = value; }
		}
		public AlbumDatePreference property_date_order_mode
		{
			get { return _datepref; }
			set { _datepref = value; }
		}
		/// <summary>
		/// Get the performer for this detail.
		/// </summary>
		public Performer property_performer { get { return _performer; } }
		/// <summary>
		/// True if the performer was deleted.
		/// </summary>
		public bool property_deleted { get { return _deleted; } }
		/// <summary>
		/// True if the performer is loaded.
		/// </summary>
		public bool property_is_loaded { get { return _isloaded; } }
		#endregion
	}
}
