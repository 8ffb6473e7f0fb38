/*
 * Exposes the members of Zalsabex.Client.EssentialsZone to the Zendazo runtime through static
 * adapter functions, each taking a Binding and the target zone as an untyped argument. Getters
 * read a property_* field and wrap it with binding.MakeDynamic. The only setter, for volume,
 * converts the incoming Value with CoerceValue and unboxes the result to double. Method entries
 * invoke nothing; they return reflection handles for the method_* members, which the caller
 * invokes. The subscribe and unsubscribe pair attaches and detaches the binding's Handler1 as the
 * zone's Changed handler, and removal works because a freshly created delegate with the same
 * target and method compares equal to the one added.
 */
using System;

/// <summary>
/// Every adapter is static and keeps no state of its own, so the same functions serve any number of
/// zones and bindings. arg0 must be an EssentialsZone. Any other type makes the cast throw
/// InvalidCastException, and null makes the member access throw NullReferenceException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_EssentialsZone
{
    // field property[clip_muted](Boolean) -> Boolean
    public static Zendazo.Runtime.Value property_get_clip_muted(Zendazo.Runtime.Binding binding, object arg0)
    {
        // Reads the field at call time and caches nothing, so each call sees the zone's current
        // value, and re-reading after a Changed notification picks up new state.
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_clip_muted);
    }

    // field property[volume_level](Int32) -> Int32
    public static Zendazo.Runtime.Value property_get_volume_level(Zendazo.Runtime.Binding binding, object arg0)
    {
        // volume_level has only a getter here, so the runtime can read it as Int32 but cannot
        // write it through these adapters.
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_volume_level);
    }

    // field property[volume_percent](Int32) -> Int32
    public static Zendazo.Runtime.Value property_get_volume_percent(Zendazo.Runtime.Binding binding, object arg0)
    {
        // volume_percent is likewise read-only here. The only write path offered is the Double
        // volume setter further down.
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_volume_percent);
    }

    // field property[volume](Double) -> Double
    public static Zendazo.Runtime.Value property_get_volume(Zendazo.Runtime.Binding binding, object arg0)
    {
        // volume is the only member with both a getter and a setter. The setter unboxes
        // CoerceValue's result with a (double) cast, so a value that comes back boxed as another
        // type, such as an int, throws InvalidCastException instead of converting.
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_volume);
    }

    // field property[muted](Boolean) -> Boolean
    public static Zendazo.Runtime.Value property_get_muted(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_muted);
    }

    // field property[held_for_silence](Boolean) -> Boolean
    public static Zendazo.Runtime.Value property_get_held_for_silence(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_held_for_silence);
    }

    // field property[system_output](String) -> String
    public static Zendazo.Runtime.Value property_get_system_output(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_system_output);
    }

    // field property[image](String) -> String
    public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_image);
    }

    // field property[can_previous](Boolean) -> Boolean
    public static Zendazo.Runtime.Value property_get_can_previous(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_can_previous);
    }

    // field property[can_next](Boolean) -> Boolean
    public static Zendazo.Runtime.Value property_get_can_next(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_can_next);
    }

    // field property[is_playing](Boolean) -> Boolean
    public static Zendazo.Runtime.Value property_get_is_playing(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_is_playing);
    }

    // field property[phase](Int32) -> Int32
    public static Zendazo.Runtime.Value property_get_phase(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_phase);
    }

    // field property[count](Int32) -> Int32
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_count);
    }

    // field property[index](Int32) -> Int32
    public static Zendazo.Runtime.Value property_get_index(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_index);
    }

    // field property[artist](String) -> String
    public static Zendazo.Runtime.Value property_get_artist(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_artist);
    }

    // field property[subtitle](String) -> String
    public static Zendazo.Runtime.Value property_get_subtitle(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_subtitle);
    }

    // field property[album_title](String) -> String
    public static Zendazo.Runtime.Value property_get_album_title(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_album_title);
    }

    // field property[track_title](String) -> String
    public static Zendazo.Runtime.Value property_get_track_title(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_track_title);
    }

    // field property[title](String) -> String
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_title);
    }

    // field property[deck](Boolean) -> Boolean
    public static Zendazo.Runtime.Value property_get_deck(Zendazo.Runtime.Binding binding, object arg0)
    {
        return binding.MakeDynamic(((Zalsabex.Client.EssentialsZone)arg0).property_deck);
    }

    // field property[volume](Double) -> Double
    public static void property_set_volume(Zendazo.Runtime.Binding binding, object arg0, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.EssentialsZone)arg0).property_volume = (double)binding.CoerceValue(value, typeof(double));
    }

    // method method[take_key](String) -> Void
    public static System.Reflection.MethodBase[] method_take_key()
    {
        // Passing the exact parameter types means only an instance method_take_key with a single
        // String parameter matches. BindingFlags.NonPublic lets a private method match, and the
        // absence of Static excludes static ones. If nothing matches, GetMethod returns null, but
        // the array still has length one and holds that null.
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.EssentialsZone).GetMethod("method_take_key", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
                null, new Type[] { typeof(String) }, null)
        };
    }

    // method method[stop]() -> Void
    public static System.Reflection.MethodBase[] method_stop()
    {
        // An empty Type array selects only the parameterless overload. Without a type list,
        // GetMethod would throw AmbiguousMatchException if method_stop were overloaded.
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.EssentialsZone).GetMethod("method_stop", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
                null, new Type[] {  }, null)
        };
    }

    // method method[toggle_mute]() -> Void
    public static System.Reflection.MethodBase[] method_toggle_mute()
    {
        // As with every lookup here, the result is a one-element array even when no method is
        // found, so callers must test the element rather than the array length.
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.EssentialsZone).GetMethod("method_toggle_mute", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
                null, new Type[] {  }, null)
        };
    }

    // method method[step_volume](Int32) -> Void
    public static System.Reflection.MethodBase[] method_step_volume()
    {
        // Only a method_step_volume declared with exactly one Int32 parameter matches. One taking
        // long or double would not be found, and the element would be null.
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.EssentialsZone).GetMethod("method_step_volume", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
                null, new Type[] { typeof(Int32) }, null)
        };
    }

    // method method[save_volume]() -> Void
    public static System.Reflection.MethodBase[] method_save_volume()
    {
        // Each call builds a new array and repeats the reflection lookup. Nothing is cached
        // between calls.
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.EssentialsZone).GetMethod("method_save_volume", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
                null, new Type[] {  }, null)
        };
    }

    // method method[close_muted]() -> Void
    public static System.Reflection.MethodBase[] method_close_muted()
    {
        // This is the last method lookup. The event adapters that follow bind Handler1, which
        // takes an object parameter, to an Action of EssentialsZone through
        // Delegate.CreateDelegate.
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.EssentialsZone).GetMethod("method_close_muted", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
                null, new Type[] {  }, null)
        };
    }

    // event subscribe[changed](Zalsabex.Client.EssentialsZone) -> Void
    public static void subscribe(Zendazo.Runtime.Binding binding, object arg0)
    {
        ((Zalsabex.Client.EssentialsZone)arg0).Changed += (Action<Zalsabex.Client.EssentialsZone>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.EssentialsZone>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", 
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
            null, new Type[] { typeof(object) }, null));
    }

    // event unsubscribe[changed](Zalsabex.Client.EssentialsZone) -> Void
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object arg0)
    {
        ((Zalsabex.Client.EssentialsZone)arg0).Changed -= (Action<Zalsabex.Client.EssentialsZone>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.EssentialsZone>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", 
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
            null, new Type[] { typeof(object) }, null));
    }
}
