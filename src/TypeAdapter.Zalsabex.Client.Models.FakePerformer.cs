/*
 * Only connects a Binding to FakePerformer's Changed event; this adapter exposes no properties or
 * methods of the model.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_FakePerformer
{
    public static void subscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.FakePerformer) arg1 ).Changed += ( System.Action<global::Zalsabex.Broker.Api.PerformerLite> )System.Delegate.CreateDelegate( typeof(System.Action<global::Zalsabex.Broker.Api.PerformerLite>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
    public static void unsubscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.FakePerformer) arg1 ).Changed -= ( System.Action<global::Zalsabex.Broker.Api.PerformerLite> )System.Delegate.CreateDelegate( typeof(System.Action<global::Zalsabex.Broker.Api.PerformerLite>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
}
