/*
 * Exposes five properties of an IDebugBits receiver to the Zendazo runtime. Each getter casts the
 * object receiver, reads one property and returns binding.MakeDynamic of that value, and no state
 * is kept between calls.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

/// TypeAdapter impl for IDebugBits (interface).
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDebugBits
{
    public static Value property_get_SoodDebug(Binding binding, object receiver)
    {
        // A receiver of another type fails here with InvalidCastException before binding is used.
        var typed = (IDebugBits)receiver;
        return binding.MakeDynamic(typed.SoodDebug);
    }

    public static Value property_get_Roondns(Binding binding, object receiver)
    {
        var typed = (IDebugBits)receiver;
        return binding.MakeDynamic(typed.Roondns);
    }

    public static Value property_get_Messaging(Binding binding, object receiver)
    {
        var typed = (IDebugBits)receiver;
        return binding.MakeDynamic(typed.Messaging);
    }

    public static Value property_get_Threadpool(Binding binding, object receiver)
    {
        var typed = (IDebugBits)receiver;
        return binding.MakeDynamic(typed.Threadpool);
    }

    public static Value property_get_Bytebuffer(Binding binding, object receiver)
    {
        var typed = (IDebugBits)receiver;
        return binding.MakeDynamic(typed.Bytebuffer);
    }
}
