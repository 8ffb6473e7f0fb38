using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "debug".</summary>
    internal sealed class DebugBits : IDebugBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.debug"; } }
        /// <summary>Enable keeping stack traces for malloc/new allocations (-d6352)</summary>
        public bool Bytebuffer { get { return BitsRuntime.GetBool("zalsabex.debug.bytebuffer", false); } }
        /// <summary>Enable thread-pool job duration tracking and periodic overcommit diagnostics (-d6108)</summary>
        public bool Threadpool { get { return BitsRuntime.GetBool("zalsabex.debug.threadpool", false); } }
        /// <summary>Set by --ddebug_messaging / ConfigType.FromFile(false)|null / forced on in non-production prefs (env=Development/Staging/1).</summary>
        public bool Messaging { get { return BitsRuntime.GetBool("zalsabex.debug.messaging", false); } }
        /// <summary>Set by --ddebug_roondns / ConfigType.FromFile(false)|null (not overridden by production prefs — a production build can enable it).</summary>
        public bool Roondns { get { return BitsRuntime.GetBool("zalsabex.debug.roondns", false); } }
        /// <summary>Enable SOOD debug logging (controlled by project_sood_debug pref)</summary>
        public bool SoodDebug { get { return BitsRuntime.GetBool("zalsabex.debug.sood_debug", false); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before any subscription is made.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // Five keys, matching the getters. Messaging and Roondns document command-line and
            // preference sources, but only changes that reach this runtime under these keys notify
            // subscribers.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.debug.bytebuffer", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.debug.threadpool", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.debug.messaging", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.debug.roondns", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.debug.sood_debug", context, onAnyChanged)
            });
        }
    }
}
