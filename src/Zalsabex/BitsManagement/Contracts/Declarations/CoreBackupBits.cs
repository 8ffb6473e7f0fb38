/*
 * Exposes one integer setting under its Path, fetched from BitsRuntime on every get, and lets a
 * caller register one callback for that key through a disposable CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class CoreBackupBits : ICoreBackupBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.backup";

        /// <summary>
        /// Plain GetInt with default 0; no range is passed, unlike the clamped reads elsewhere.
        /// </summary>
        public Int32 DebugDelay => BitsRuntime.GetInt("zalsabex.broker.core.backup.debug_delay", 0);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.backup.debug_delay", context, onAnyChanged)
            });
        }
    }
}
