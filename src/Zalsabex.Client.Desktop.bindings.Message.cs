/// <summary>
/// Binds Message to the Zendazo runtime with four read-only getters (UserData, Templates, Tags,
/// Status) and three method entries. The method entries resolve NotifySeen, NotifyEngaged and
/// Dismiss as parameterless instance methods on Message. subscribe and unsubscribe add and remove a
/// handler on the Changed event that calls the engine's Handler1. A later unsubscribe must get the
/// same engine and message pair that subscribe got, so the delegates match.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Message
{
    public static Zendazo.Runtime.Value property_get_user_data(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.Message)self).UserData);
    }
    
    public static Zendazo.Runtime.Value property_get_templates(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.Message)self).Templates);
    }
    
    public static Zendazo.Runtime.Value property_get_tags(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.Message)self).Tags);
    }
    
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.Message)self).Status);
    }
    
    /// <summary>
    /// The empty Type array selects only the overload without arguments. Because the method is an
    /// instance method, the runtime must supply the Message when it invokes the handle.
    /// </summary>
    public static System.Reflection.MethodBase[] method_notify_seen()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.Message).GetMethod("NotifySeen", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    }
    
    public static System.Reflection.MethodBase[] method_notify_engaged()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.Message).GetMethod("NotifyEngaged", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    }
    
    public static System.Reflection.MethodBase[] method_dismiss()
    {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.Message).GetMethod("Dismiss", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    }
    
    /// <summary>
    /// Builds an Action&lt;Message&gt; bound to this engine's Handler1(object). CreateDelegate
    /// accepts this because a Message argument can be passed to an object parameter. If Handler1 is
    /// not found, GetMethod returns null and CreateDelegate throws ArgumentNullException. Each call
    /// adds another handler, so subscribing twice makes Handler1 run twice on each Changed.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding engine, object self)
    {
        ((Zalsabex.Broker.Api.Message)self).Changed += (System.Action<Zalsabex.Broker.Api.Message>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Message>), (object)engine, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    
    /// <summary>
    /// A new delegate is built here instead of reusing the stored one. -= still removes the earlier
    /// handler, because delegates with the same target and method compare equal. That match needs
    /// the same engine instance that subscribe received.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding engine, object self)
    {
        ((Zalsabex.Broker.Api.Message)self).Changed -= (System.Action<Zalsabex.Broker.Api.Message>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Message>), (object)engine, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
