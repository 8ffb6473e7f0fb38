using System;

namespace Zalsabex.Client
{
    /// <summary>
    /// Runs a registered action at most once, also honouring an optional durable
    /// record of an earlier run.
    /// </summary>
    public sealed class OneShotActionGate
    {
        private readonly Func<bool> _hasFiredDurably;
        private readonly Action _markFiredDurably;
        private Action _action;
        private bool _fired;

        public OneShotActionGate()
        {
        }

        /// <summary>
        /// Creates a gate whose fired state is also read from and recorded to a durable store.
        /// </summary>
        public OneShotActionGate(Func<bool> hasFiredDurably, Action markFiredDurably)
        {
            _hasFiredDurably = hasFiredDurably;
            _markFiredDurably = markFiredDurably;
        }

        /// <summary>
        /// Registers the action to run. Registration does not consume the gate.
        /// </summary>
        public void Register(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// Runs the registered action if neither this gate instance nor the durable record
        /// has already fired. Returns true only when this call executes that action.
        /// </summary>
        public bool Invoke()
        {
            // Fired is checked before the action so a second call never runs it, even after a
            // durable hit.
            if (_fired)
                return false;

            var action = _action;
            // With nothing registered the gate stays unconsumed, so a later Register and Invoke
            // can still fire.
            if (action == null)
                return false;

            // A durable record from an earlier run consumes this gate without running the action.
            if (_hasFiredDurably != null && _hasFiredDurably())
            {
                _fired = true;
                return false;
            }

            // Marked before running, so a throwing action is not retried and the durable record is
            // not written.
            _fired = true;
            action();
            _markFiredDurably?.Invoke();
            return true;
        }
    }
}
