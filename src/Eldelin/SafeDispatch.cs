using Base;
using System;

namespace Eldelin
{
    /// <summary>
    /// Exception-isolating fan-out for small event callbacks.
    /// Invokes each subscriber with its own try/catch so one
    /// subscriber's throw cannot kill the rest of the fan-out,
    /// and the exception is logged with enough context to tell
    /// which subscriber and which event failed.
    /// </summary>
    public static class SafeDispatch
    {
        /// <summary>
        /// Call every subscriber, swallowing and logging any
        /// exceptions so a misbehaving subscriber can't skip
        /// the rest.
        /// </summary>
        /// <param name="what">Descriptor for error log lines
        /// (e.g. <c>"EventHaveStats"</c>). Appears in every
        /// warning so a single grep locates all swallowed
        /// throws for one event.</param>
        /// <param name="subscribers">Typically the event's
        /// backing delegate. If it is <c>null</c>, this is a
        /// no-op.</param>
        /// <param name="arg">Argument to pass to each
        /// subscriber. Every subscriber sees the same
        /// value.</param>
        public static void Invoke<T>(string what, Action<T> subscribers, T arg)
        {
            // A null delegate means the event has no subscribers.
            if (subscribers == null) return;
            // Taking a snapshot of the invocation list means subscribers added or removed during
            // dispatch don't affect this round.
            foreach (Action<T> sub in subscribers.GetInvocationList())
            {
                try
                {
                    sub(arg);
                }
                catch (Exception e)
                {
                    // Each subscriber runs alone, so a throw is logged with its type and method
                    // and the remaining subscribers still run.
                    Log.WriteError(
                        "[safedispatch] {0}: subscriber {1}.{2} threw, skipping it: {3}",
                        what,
                        _TargetName(sub),
                        sub.Method.Name,
                        e
                    );
                }
            }
        }

        private static string _TargetName(Delegate subscriber)
        {
            var target = subscriber.Target;
            // A static method has no target instance.
            if (target == null)
                return "static";
            try
            {
                return target.GetType().Name;
            }
            catch
            {
                return "unknown";
            }
        }
    }
}
