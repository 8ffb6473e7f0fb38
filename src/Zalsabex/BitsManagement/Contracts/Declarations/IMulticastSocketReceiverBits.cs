/*
 * Declares the switches for the multicast discovery sockets and their read loops under
 * zalsabex.broker.core.multicastsocketreceiver. Two bits govern whether sockets are recreated or
 * closed on network change, and three choose how the read loop runs. When UseReadLoop is on,
 * QueueReadLoopToNewThread has no effect.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.core.multicastsocketreceiver")]
public interface IMulticastSocketReceiverBits : ITypedBitGroup
{
    [Bit("if true, recreate multicast send and receive sockets even if they already exist.")]
    public bool AlwaysRecreateSockets => false;

    [Bit("If true, VelneNia will close UDP sockets used for multicast based discovery when their is a network change.")]
    public bool CloseOldSockets => true;

    [Bit("if true, VelneNia will use a sequence number based mechanism to prevent multiple instances of the readloops running simultaneously in the multicast discover system")]
    public bool UseSequenceNumbersForReadloops => true;

    [Bit("Call multicast _ReadLoop on a new thread worker to prevent overflowing the stack ZALSABEX-9866")]
    public bool QueueReadLoopToNewThread => false;

    /// <summary>
    /// The Path sets the base segment use_readloop, the v2 generation gives use_readloop_v2, and
    /// the prod generation gives the .prod path, which its Reason names as the path the code reads.
    /// </summary>
    [Bit("if enabled, multicastsocketreceiver will use a while loop based readloop instead of a recursive one. If enabled the bit `zalsabex.broker.core.multicastsocketreceiver.queue_read_loop_to_new_thread` does nothing", Path = "use_readloop")]
    [Generation("v2", Path = "use_readloop_v2", Reason = "[INFERRED] The second read-loop implementation, the async MulticastSocketReceiver._ReadLoop2, versioned into the bit's name before this protocol existed.")]
    [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the v2 path must not carry over.")]
    public bool UseReadLoop => false;
}
