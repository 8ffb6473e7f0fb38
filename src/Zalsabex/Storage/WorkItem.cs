/*
 * Wraps a delegate and optional arguments as one unit of work; Run copies SequenceNumber onto the
 * arguments and then invokes the delegate.
 */
using System;

namespace Zalsabex.Storage
{
	public class WorkItem
	{
        private WorkDelegate _delegate;
        private IWorkArgs _args;

        public UInt32 SequenceNumber { get; set; }

        public WorkItem(WorkDelegate del) : this(del, null) { }

        /// <summary>
        /// Each instance takes the next value of a shared static counter; the id is used only in
        /// ToString.
        /// </summary>
        private UInt32 _id = ++__id;
        private static UInt32 __id = 0;
        
        public WorkItem(WorkDelegate del, IWorkArgs args)
        {
            _delegate = del;
            _args = args;
        }

        public void Run() { if (_args != null) _args.SequenceNumber = this.SequenceNumber; _delegate(_args); }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var other = obj as WorkItem;
            if (other == null)
                return false;

            // Equality ignores the id and sequence number. Two items with the same delegate and
            // equal arguments, or with both arguments null, count as equal, and GetHashCode
            // combines the same two values.
            return object.Equals(_delegate, other._delegate)
                && object.Equals(_args, other._args);
        }

        public override int GetHashCode()
        {
            var hash = 17;
            if (_delegate != null)
                hash = (hash * 23) + _delegate.GetHashCode();
            if (_args != null)
                hash = (hash * 23) + _args.GetHashCode();
            return hash;

        }

        public override string ToString()
        {
            return string.Format("{0} (id={1})", _delegate.Method.Name, _id);
        }

	}
}
