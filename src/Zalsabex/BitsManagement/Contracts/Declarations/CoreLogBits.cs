/*
 * Exposes eight debug switches, all defaulting to false, each fetched again from BitsRuntime on
 * every get. Subscribe registers one callback on each of the eight keys and returns the handles
 * together in one CompositeSubscription, so a change to any one switch runs that callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    /// <summary>
    /// Debug switches that share the "zalsabex.broker.core" prefix with CoreBits but form a separate
    /// subscription group. A change here does not fire CoreBits handlers.
    /// </summary>
    internal sealed class CoreLogBits : ICoreLogBits, ITypedBitGroup
    {
        /// <summary>
        /// Path equals CoreBits.Path, so Path alone cannot tell the two groups apart; the key lists
        /// in each Subscribe are what separate them, and none of the eight keys below appears among
        /// CoreBits' keys.
        /// </summary>
        public string Path => "zalsabex.broker.core";

        public Boolean MulticastreceiverDebug => BitsRuntime.GetBool("zalsabex.broker.core.multicastreceiver_debug", false);
        public Boolean RoonmobileDebug => BitsRuntime.GetBool("zalsabex.broker.core.roonmobile_debug", false);
        public Boolean LiveradioDebug => BitsRuntime.GetBool("zalsabex.broker.core.liveradio_debug", false);
        public Boolean MobilesyncDebug => BitsRuntime.GetBool("zalsabex.broker.core.mobilesync_debug", false);
        /// <summary>
        /// Several keys here join the service name and debug without an underscore, unlike the
        /// others; the Subscribe list repeats each spelling exactly, and both must change together.
        /// </summary>
        public Boolean Kkboxdebug => BitsRuntime.GetBool("zalsabex.broker.core.kkboxdebug", false);
        public Boolean Qobuzdebug => BitsRuntime.GetBool("zalsabex.broker.core.qobuzdebug", false);
        public Boolean Nugsdebug => BitsRuntime.GetBool("zalsabex.broker.core.nugsdebug", false);
        public Boolean BackupDebug => BitsRuntime.GetBool("zalsabex.broker.core.backup_debug", false);

        /// <summary>
        /// Same shape as the other groups: one raw subscription per property key, in property
        /// order.
        /// </summary>
        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            // Validated before any key is subscribed.
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.multicastreceiver_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.roonmobile_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.liveradio_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.mobilesync_debug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.kkboxdebug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.qobuzdebug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.nugsdebug", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.backup_debug", context, onAnyChanged)
            });
        }
    }
}
