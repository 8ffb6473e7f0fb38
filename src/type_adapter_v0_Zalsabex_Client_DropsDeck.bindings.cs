/// <summary>
/// Makes a Zalsabex.Client.DropsDeck usable from the Zendazo runtime. Property getters read one
/// property_ member from the cast deck and wrap it with binding.MakeDynamic. The method_ entries
/// return reflected MethodBase arrays that describe deck methods, and subscribe and unsubscribe
/// hook the binding's Handler1 onto the deck's Changed event. No state is kept in this class; every
/// entry works only on the binding and object passed in.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_DropsDeck
{
    public static Zendazo.Runtime.Value
    property_get_phase(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // property_phase is read at call time, so each read gets the deck's current value. Casting
        // obj first means a non-DropsDeck argument throws InvalidCastException, and a null obj
        // throws NullReferenceException at the member access.
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_phase);
    }

    public static Zendazo.Runtime.Value
    property_get_intro_last_album(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // The (object) cast hands the value to MakeDynamic as a plain object, boxing it when the
        // property has a value type. Every getter below follows this same shape.
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_intro_last_album);
    }

    public static Zendazo.Runtime.Value
    property_get_intro_album(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_intro_album);
    }

    public static Zendazo.Runtime.Value
    property_get_intro_template(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_intro_template);
    }

    public static Zendazo.Runtime.Value
    property_get_held_for_silence(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_held_for_silence);
    }

    public static Zendazo.Runtime.Value
    property_get_text_known(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_text_known);
    }

    public static Zendazo.Runtime.Value
    property_get_can_previous(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_can_previous);
    }

    public static Zendazo.Runtime.Value
    property_get_can_next(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_can_next);
    }

    public static Zendazo.Runtime.Value
    property_get_count(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_count);
    }

    public static Zendazo.Runtime.Value
    property_get_index(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_index);
    }

    public static Zendazo.Runtime.Value
    property_get_artist(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_artist);
    }

    public static Zendazo.Runtime.Value
    property_get_player_open(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_player_open);
    }

    public static Zendazo.Runtime.Value
    property_get_cards(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeck)obj).property_cards);
    }

    /// <summary>
    /// Each lookup builds a fresh one-element array and repeats the reflection search on every
    /// call, with nothing cached. The empty Type array matches only a parameterless
    /// method_scroll_end. The flags find public or non-public instance methods, but not static
    /// ones.
    /// </summary>
    public static System.Reflection.MethodBase[]
    method_scroll_end()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_scroll_end", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_scroll()
    {
        // GetMethod matches parameter types in order, so only a method_scroll declared as (double,
        // bool, double) is found. Changing that signature in DropsDeck leaves a null entry in the
        // returned array.
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_scroll", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(double), typeof(bool), typeof(double) }, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_tap()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_tap", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    /// <summary>
    /// method_stop, method_resume, method_pause, method_previous and method_next are all matched as
    /// parameterless instance methods, so the runtime passes them no arguments.
    /// </summary>
    public static System.Reflection.MethodBase[]
    method_stop()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_stop", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_resume()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_resume", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_pause()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_pause", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_previous()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_previous", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_next()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_next", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_toggle_listen_later()
    {
        // The lookup needs an int followed by an Action<String, String>. The delegate type must
        // match exactly, so a method taking any other callback type is not found.
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_toggle_listen_later", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(int), typeof(System.Action<System.String, System.String>) }, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_open()
    {
        // Only the single-int overload of method_open is returned, even if DropsDeck declares
        // other overloads.
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_open", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(int) }, null),
        };
    }

    /// <summary>
    /// method_length_ms and method_position_ms are both matched as parameterless instance methods;
    /// their return types play no part in the lookup.
    /// </summary>
    public static System.Reflection.MethodBase[]
    method_length_ms()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_length_ms", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_position_ms()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsDeck).GetMethod("method_position_ms", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    /// <summary>
    /// CreateDelegate binds the object-typed Handler1 to Action&lt;DropsDeck&gt; with binding as
    /// its target, which .NET permits when the delegate's parameter is a reference type. If binding
    /// fails, it throws rather than returning null. Subscribing twice adds two handlers, so
    /// Handler1 then runs twice per event.
    /// </summary>
    public static void
    subscribe(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        ((Zalsabex.Client.DropsDeck)obj).Changed += (System.Action<Zalsabex.Client.DropsDeck>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.DropsDeck>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
    }

    /// <summary>
    /// This only detaches when given the same binding that subscribed, because removal finds the
    /// handler by target and method equality. Each call removes one of any duplicate subscriptions,
    /// and removing a handler that was never added does nothing.
    /// </summary>
    public static void
    unsubscribe(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        ((Zalsabex.Client.DropsDeck)obj).Changed -= (System.Action<Zalsabex.Client.DropsDeck>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.DropsDeck>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
    }
}
