using System;
using System.Collections.Generic;
using System.Threading;

using Zendazo;

using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Contracts;

namespace QuameRio.BitsBinding
{
    /// <summary>
    /// Exposes <c>Zalsabex.BitsManagement.Contracts</c> to Broo: a lookup root the
    /// bare noun <c>bits</c> resolves to, and <c>Subscribe</c> / <c>Unsubscribe</c>
    /// on a bit group.
    /// </summary>
    public static class BitsBrooBinding
    {
        private static readonly object _lock = new object();
        private static readonly BitsBrooRoot _root = new BitsBrooRoot();
        private static GroupHooks? _hooks;

        /// <summary>
        /// Wires the Bits binding into a Quamerio: group notifications are
        /// posted to <paramref name="engineContext"/>. Returns the lookup root.
        /// </summary>
        public static BitsBrooRoot Install(System.Threading.SynchronizationContext engineContext)
        {
            ArgumentNullException.ThrowIfNull(engineContext);
            lock (_lock)
            {
                // Only the first Install's context is used; later calls keep the existing hooks
                // and their context.
                _hooks ??= new GroupHooks(engineContext);
            }
            return _root;
        }

        internal static GroupHooks Hooks
        {
            get
            {
                // Subscribing before Install fails loudly instead of creating hooks that have no
                // context to post to.
                lock (_lock) return _hooks
                    ?? throw new InvalidOperationException(
                        "Broo subscribed to a bit group before BitsBrooBinding.Install.");
            }
        }
    }

    /// <summary>
    /// Keeps one Bits subscription per (group, subscriber), so that evaluating two
    /// statements that both ask the same noun does not register the group twice.
    /// </summary>
    internal sealed class GroupHooks
    {
        private readonly SynchronizationContext engineContext;
        private readonly object _lock = new();

        // Keyed by the subscriber as well as the group, so each subscriber holds
        // and releases its own subscription.
        private readonly Dictionary<(ITypedBitGroup Group, object Owner), IDisposable> _hooks = new();

        public GroupHooks(SynchronizationContext engineContext)
        {
            this.engineContext = engineContext;
        }

        public void Hook(ITypedBitGroup group, object owner, Action<object> notify)
        {
            lock (_lock)
            {
                // A second Hook for the same group and owner keeps the first subscription and its
                // notify callback.
                if (_hooks.ContainsKey((group, owner))) return;

                // The subscription is created under the lock so two concurrent Hooks cannot both
                // subscribe.
                _hooks[(group, owner)] = group.Subscribe(
                    engineContext,
                    () => notify(group));
            }
        }

        public void Unhook(ITypedBitGroup group, object owner)
        {
            IDisposable? subscription;
            lock (_lock)
            {
                // Unhooking a pair that was never hooked, or already unhooked, does nothing.
                if (!_hooks.Remove((group, owner), out subscription)) return;
            }
            // Disposed outside the lock, so any work Dispose does cannot run while other hooks
            // wait.
            subscription.Dispose();
        }
    }

    /// <summary>
    /// <c>Subscribe</c> / <c>Unsubscribe</c> on a bit group, keyed by the calling
    /// Broo context.
    /// </summary>
    [Extension(typeof(ITypedBitGroup), ExposeDerivedProperties = true)]
    public static class brooexposure_ITypedBitGroup
    {
        public static void Subscribe(ITypedBitGroup self, BrooContext cx)
        {
            // The context is the owner, so each context subscribes once per group and releases
            // only its own subscription.
            BitsBrooBinding.Hooks.Hook(self, cx, cx.NotifyChanged);
        }

        public static void Unsubscribe(ITypedBitGroup self, BrooContext cx)
        {
            BitsBrooBinding.Hooks.Unhook(self, cx);
        }
    }

    /// <summary>
    /// The root the bare noun <c>bits</c> resolves to; <c>get(name)</c> looks a
    /// bit up by name.
    /// </summary>
    public sealed class BitsBrooRoot
    {
        internal BitsBrooRoot() { }

        public Bit constmethod_get(string name)
        {
            return Bits.Get(name);
        }
    }
}
