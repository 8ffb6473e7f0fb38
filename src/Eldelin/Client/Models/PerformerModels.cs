/*
 * PerformerDetail and WorkDetail each load one performer or work asynchronously through the root
 * broker's library and keep the result. They watch it for deletion and tell the root of every
 * state change. Calls go method_load, then the result callback with a status and a base64
 * persistent id, then method_discard to detach. PerformerDetail also runs a registered lazy
 * handler once, when the performer has finished loading.
 */
using Base;
using Zendazo;
using ClosedXML.Excel;
using Meltelio;
using Zalsabex.Broker.Api;
using System;
using System.Security.Cryptography;

namespace Eldelin.Client.Models
{
	/// <summary>
	/// Perform actions having to do with a performer being deleted/merged etc.
	/// 
	/// This class assumes that it will only be used for editing a single entity.
	/// If that ever needs to loosen for some reason, some new approach will be
	/// needed here or in the consumer to key data/discard etc
	/// </summary>
	public class PerformerDetail
	{
		readonly RootBase _root;
		Performer _performer;
		bool _deleted;
		bool _isloaded;
		bool _basic;
		Action<PerformerBase> _replacedcb;
		/// <summary>
		/// Ensures the lazy handler runs at most once per load. method_load resets it.
		/// </summary>
		bool _lazyworkdone = false;
		Action _lazyhandler;
		AlbumDatePreference _datepref;
		OrderingDirection _direction = OrderingDirection.Ascending;

		public PerformerDetail( RootBase root, bool basic = false)
		{
			_root = root;
			_basic = basic;
		}
		public void method_register_lazy_handler(Action cb)
		{
			// Register the handler before the load result arrives. If the performer is already
			// fully loaded at that point, the handler runs only from ev_result.
			_lazyhandler = cb;
		}

		/// <summary>
		/// Clears the per-load flags and asks for either the basic or the full performer, as set in
		/// the constructor. The root is notified so consumers can see is_loaded turn false.
		/// </summary>
		public void method_load( PerformerBase perf, Action<string, string> cb, Action<PerformerBase> replacedcb )
		{
			_deleted = false;
			_lazyworkdone = false;
			_isloaded = false;
			_replacedcb = replacedcb;

			if (_basic)
			{
				_root.Broker.Library.GetPerformer(perf, GetPerformerMode.Basic, res => ev_result(res, cb));
			}
			else
			{
				_root.Broker.Library.GetPerformer(perf, res => ev_result(res, cb));
			}
			_root.NotifyChanged(this);
		}

		/// <summary>
		/// On success, cb gets the status and the base64 form of the persistent id's binary value.
		/// A failure or a null value gives cb a null id. _isloaded is set and the root notified
		/// before cb runs, so the consumer sees the loaded state inside the callback.
		/// </summary>
		private void ev_result(Result< Performer > result, Action<string, string> cb)
		{
			if (result.IsSuccess && result.Value!=null)
			{
				var performer=result.Value;
				_performer = performer;
				performer.Deleted += ev_deleted;

				bool is_work_done_already = false;
				if (!performer.IsLoading)
				{
					_lazyworkdone = true;
					is_work_done_already = true;
				}
				else
				{
					performer.Changed += ev_lazy_changed;
				}

				_isloaded = true;
				_root.NotifyChanged(this);
				cb(result.Status, Convert.ToBase64String(performer.PersistentPerformerId.ToBinary()));

				// A performer that is already done loading raises no later Changed event for this
				// purpose, so the handler is called here, after cb.
				if (is_work_done_already && _lazyhandler!=null)
				{
					_lazyhandler();
				}
			}
			else
			{
				cb(result.Status, null);
			}
		}

		/// <summary>
		/// A non-null newperf is the performer this one was replaced by. It is passed on so the
		/// consumer can load it.
		/// </summary>
		private void ev_deleted(Performer performer, PerformerBase newperf)
		{
			_deleted = true;
			_root.NotifyChanged(this);
			if (newperf != null && _replacedcb != null)
			{
				_replacedcb(newperf);
			}
		}

		private void ev_lazy_changed(PerformerLite perf)
		{
			if (_lazyworkdone==false && !(_performer.IsLoading))
			{
				//somehow this is getting called more than once, so check if we've already call the actual changed handler once
				_lazyworkdone = true;
				if (_lazyhandler != null)
				{
					_lazyhandler();
				}
			}
		}

		/// <summary>
		/// Both handlers are detached before Destroy so no events reach this object afterwards.
		/// _deleted is kept, so a deletion stays visible after discard.
		/// </summary>
		public void method_discard()
		{
			if (_performer != null)
			{
				_performer.Deleted -= ev_deleted;
				_performer.Changed -= ev_lazy_changed;
				_performer.Destroy();
				_performer=null;
			}
			_replacedcb = null;
			_lazyhandler = null;
			_isloaded = false;
		}

		public Performer property_performer { get { return _performer; } }

		public bool property_deleted { get { return _deleted; } }

		public bool property_is_loaded { get { return _isloaded; } }

		/// <summary>
		/// Plain view settings that load and discard leave untouched. The direction defaults to
		/// Ascending.
		/// </summary>
		public OrderingDirection property_albums_direction
		{
			get { return this._direction; }
			set { this._direction = value; }
		}

		public AlbumDatePreference property_date_order_mode
		{
			get { return _datepref; }
			set { _datepref = value; }
		}
	}

	/// <summary>
	/// Same load, delete and replace flow as PerformerDetail for a work, without the lazy handler.
	/// </summary>
	public class WorkDetail
	{
		readonly RootBase _root;
		Work _work;
		bool _deleted;
		bool _isloaded;
		bool _basic;
		Action<WorkBase> _replacedcb;

		public WorkDetail(RootBase root, bool basic = false)
		{
			_root = root;
			_basic = basic;
		}

		public void method_load(WorkBase workbase, Action<string, string> cb, Action<WorkBase> replacedcb)
		{
			_deleted = false;
			_isloaded = false;
			_replacedcb = replacedcb;

			if (_basic)
			{
				_root.Broker.Library.GetWork(workbase, GetWorkMode.Basic, res => ev_result(res, cb));
			}
			else
			{
				_root.Broker.Library.GetWork(workbase, res => ev_result(res, cb));
			}
			_root.NotifyChanged(this);
		}
		
		private void ev_result(Result<Work> result, Action<string, string> cb)
		{
			if (result.IsSuccess && result.Value != null)
			{
				var work = result.Value;
				_work = work;
				work.Deleted += ev_deleted;
				_isloaded = true;
				_root.NotifyChanged(this);
				cb(result.Status, Convert.ToBase64String(work.PersistentWorkId.ToBinary()));
			}
			else
			{
				cb(result.Status, null);
			}
		}

		private void ev_deleted(Work work, WorkBase newwork)
		{
			_deleted = true;
			_root.NotifyChanged(this);
			if (newwork != null && _replacedcb != null)
			{
				_replacedcb(newwork);
			}
		}

		/// <summary>
		/// Only detaches the Deleted handler and clears the state; the Work object is not destroyed
		/// here.
		/// </summary>
		public void method_discard()
		{
			if(_work!=null)
			{
				_work.Deleted -= ev_deleted;
			}
			_work = null;
			_replacedcb = null;
			_isloaded = false;
		}

		public Work property_work { get { return _work; } }

		public bool property_deleted { get { return _deleted; } }

		public bool property_is_loaded { get { return _isloaded; } }
	}
}
