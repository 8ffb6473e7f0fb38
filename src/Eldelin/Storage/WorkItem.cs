/*
 * Wraps a work delegate and its optional arguments so they can be run later and compared. Run
 * copies the item's SequenceNumber onto the arguments before invoking, or passes null when there
 * are none. Equality and the hash code depend only on the delegate and the arguments, so two items
 * for the same call are equal. The per-instance id appears only in ToString.
 */
using System;

namespace Eldelin.Storage {
    public class WorkItem {
        public uint SequenceNumber { get; set; }

        public WorkItem(WorkDelegate del) : this(del, null) {
        }

        public WorkItem(WorkDelegate del, IWorkArgs args) {
            _delegate = del;
            _args = args;
        }

        public void Run() {
            if (_args != null) {
                _args.SequenceNumber = SequenceNumber;
            }
            _delegate(_args);
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            WorkItem otherItem = obj as WorkItem;
            if (otherItem == null) {
                return false;
            }

            return object.Equals(_delegate, otherItem._delegate)
                   && object.Equals(_args, otherItem._args);
        }

        /// <summary>
        /// Each non-null part is mixed in with the 17/23 scheme, so items that are equal under
        /// Equals also get equal hashes.
        /// </summary>
        public override int GetHashCode() {
            int hash = 17;

            if (_delegate != null) {
                hash = hash * 23 + _delegate.GetHashCode();
            }

            if (_args != null) {
                hash = hash * 23 + _args.GetHashCode();
            }

            return hash;
        }

        public override string ToString() {
            return string.Format("{0} (id={1})", _delegate.Method.Name, _id);
        }

        private WorkDelegate _delegate;
        private IWorkArgs _args;

        #region private vars
        private static uint __id;
        private uint _id = ++__id;
        #endregion
    }
}
