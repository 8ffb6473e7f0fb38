using System;

namespace Zalsabex.Storage
{
    internal sealed partial class PostedCallbacks<TAdded, TRemoved, TModified>
    {
        /// <summary>
        /// Posts the notice to the thread that created this object. Nothing is posted for a
        /// missing delegate or after End, and a notice still queued when End comes is dropped.
        /// </summary>
        private void _Post<TDelegate>(TDelegate callback, Action<TDelegate> invoke) where TDelegate : Delegate
        {
            if (callback == null || _ended)
                return;

            _cx.Post(() =>
            {
                if (!_ended)
                    invoke(callback);
            });
        }
    }
}
