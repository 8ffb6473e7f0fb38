/*
 * Exposes five IMulticastSocketReceiverBits properties as Value results, with one static getter
 * per property. Each getter casts the object receiver and converts the value with the binding's
 * MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMulticastSocketReceiverBits
{
    /// <summary>
    /// The getters read independently, so a caller combining several of these values gets separate
    /// reads rather than one consistent snapshot.
    /// </summary>
    public static Value property_get_UseReadLoop(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMulticastSocketReceiverBits)@this).UseReadLoop);
    public static Value property_get_QueueReadLoopToNewThread(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMulticastSocketReceiverBits)@this).QueueReadLoopToNewThread);
    public static Value property_get_UseSequenceNumbersForReadloops(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMulticastSocketReceiverBits)@this).UseSequenceNumbersForReadloops);
    public static Value property_get_CloseOldSockets(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMulticastSocketReceiverBits)@this).CloseOldSockets);
    public static Value property_get_AlwaysRecreateSockets(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMulticastSocketReceiverBits)@this).AlwaysRecreateSockets);
}
