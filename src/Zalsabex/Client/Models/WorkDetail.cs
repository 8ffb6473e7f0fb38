using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Extra layer on top of Work, that handles additional
    /// methods of the client and exceptions.
    /// </summary>
    public class WorkDetail
    {
        #region fields
        /// <summary>
        /// Current root
        /// </summary>
        private readonly RootBase _root;
        /// <summary>
        /// Current work
        /// </summary>
        private Work _work;
        /// <summary>
        /// True if the work was deleted.
        /// </summary>
        private bool _deleted;
        /// <summary>
        /// True if the work is loaded.
        /// </summary>
        private bool _isloaded;
        /// <summary>
        /// True if we load work in basic mode.
        /// </summary>
        private bool _basic;
        /// <summary>
        /// Function of app to be called if this work become deleted.
        /// </summary>
        private Action<WorkBase> _replacedcb;
        #endregion
        #region constructors
        /// <summary>
        /// Create a new work detail.
        /// </summary>
        /// <param name="root">Root object</param>
        /// <param name="basic">If true, than only load basic information about the work.</param>
        public WorkDetail(RootBase root, bool basic = false)
        {
            // Basic mode is fixed for the lifetime of this detail; every later method_load uses
            // the same mode.
            _root = root;
            _basic = basic;
        }
        #endregion
        #region method_load
        /// <summary>
        /// Load the work detail.
        /// </summary>
        /// <param name="workbase"></param>
        /// <param name="cb"></param>
        /// <param name="replacedcb"></param>
        public void method_load(WorkBase workbase, Action<string, string> cb, Action<WorkBase> replacedcb)
        {
            // Flags are reset before the request so the interface never shows the previous work as
            // loaded or deleted while the new one is fetched.
            _deleted = false;
            _isloaded = false;

            // Stored up front, so a new load replaces the callback of an earlier one.
            _replacedcb = replacedcb;

            if (_basic)
            {
                _root.Broker.Library.GetWork(workbase, GetWorkMode.Basic,
                                                  res => ev_result(res, cb));
            }
            else
            {
                _root.Broker.Library.GetWork(workbase, res => ev_result(res, cb));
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
        private void ev_result(Base.Result<Work> result, Action<string, string> cb)
        {
            // A success without a value is treated like a failure, so cb always gets either a
            // valid id or null.
            if (result.IsSuccess && result.Value != null)
            {
                Work p = result.Value;

                if (_work != null)
                    _work.Deleted -= ev_deleted;
                _work = p;
                // Subscribed before notifying, so a deletion arriving during the callbacks below
                // is still caught.
                p.Deleted += ev_deleted;

                // Marked loaded only after _work is set, so property_is_loaded true always implies
                // property_work is available.
                _isloaded = true;

                _root.NotifyChanged(this);

                // The id handed to cb is the persistent work id as binary, encoded in Base64.
                cb(result.Status, Convert.ToBase64String(p.PersistentWorkId.ToBinary()));
            }
            else
                cb(result.Status, null);
        }
        #endregion
        #region ev_deleted
        /// <summary>
        /// Called when the work has been deleted.
        /// </summary>
        /// <param name="perf"></param>
        /// <param name="newobj"></param>
        private void ev_deleted(Work perf, Broker.Api.WorkBase newobj)
        {
            // Deletion does not clear _work or _isloaded; the interface reads property_deleted to
            // tell the states apart.
            _deleted = true;

            _root.NotifyChanged(this);

            // if we have an updated work, replace
            if (newobj != null && _replacedcb != null)
                _replacedcb(newobj);
        }
        #endregion
        #region method_discard
        /// <summary>
        /// Discard the work detail.
        /// </summary>
        public void method_discard()
        {
            if (_work != null)
            {
                // Unsubscribing keeps a later deletion of this work from reaching a discarded
                // detail.
                _work.Deleted -= ev_deleted;
            }

            _work = null;

            _replacedcb = null;
            _isloaded = false;
        }
        #endregion

        #region properties
        /// <summary>
        /// Get the work for this detail.
        /// </summary>
        public Work property_work { get { return _work; } }
        /// <summary>
        /// True if the work was deleted.
        /// </summary>
        public bool property_deleted { get { return _deleted; } }
        /// <summary>
        /// True if the work is loaded.
        /// </summary>
        public bool property_is_loaded { get { return _isloaded; } }
        #endregion
    }
}
