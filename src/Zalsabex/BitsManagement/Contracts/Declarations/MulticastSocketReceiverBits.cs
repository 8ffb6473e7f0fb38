/*
 * Groups five boolean switches for the multicast socket receiver, each fetched from BitsRuntime on
 * every get rather than stored in the class. Subscribe attaches the same callback to all five keys
 * and returns the handles together in one CompositeSubscription, so a change to any single switch
 * runs the callback without naming which one changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class MulticastSocketReceiverBits : IMulticastSocketReceiverBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.multicastsocketreceiver";

        /// <summary>
        /// Defaults are recreate-sockets off and close-old-sockets on; these are independent keys,
        /// and nothing in this class ties one to the other.
        /// </summary>
        public Boolean AlwaysRecreateSockets => BitsRuntime.GetBool("zalsabex.broker.core.multicastsocketreceiver.always_recreate_sockets", false);
        public Boolean CloseOldSockets => BitsRuntime.GetBool("zalsabex.broker.core.multicastsocketreceiver.close_old_sockets", true);
        public Boolean UseSequenceNumbersForReadloops => BitsRuntime.GetBool("zalsabex.broker.core.multicastsocketreceiver.use_sequence_numbers_for_readloops", true);
        public Boolean QueueReadLoopToNewThread => BitsRuntime.GetBool("zalsabex.broker.core.multicastsocketreceiver.queue_read_loop_to_new_thread", false);
        /// <summary>
        /// The property name drops the v2 and .prod parts of its key, so search by key when tracing
        /// this switch; Subscribe uses the same full key.
        /// </summary>
        public Boolean UseReadLoop => BitsRuntime.GetBool("zalsabex.broker.core.multicastsocketreceiver.use_readloop_v2.prod", false);

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.multicastsocketreceiver.always_recreate_sockets", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.multicastsocketreceiver.close_old_sockets", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.multicastsocketreceiver.use_sequence_numbers_for_readloops", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.multicastsocketreceiver.queue_read_loop_to_new_thread", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.multicastsocketreceiver.use_readloop_v2.prod", context, onAnyChanged)
            });
        }
    }
}
