/*
 * Adapter for Folder. parent is read straight from the object, while image, is_banned and
 * is_favorite come from static helpers on brooexposure_BROKERFolder. The banned and favorite flags
 * are not changed through setters. Instead, the adapter returns reflected handles to helpers that
 * also take an Action<string>, which the caller passes when invoking them. subscribe and
 * unsubscribe tie the binding's Handler1 to Folder.Changed, the same way the AuxFile adapter does.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_Folder
{
    public static Value property_get_parent(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.Folder)arg0 ).Parent ));
    }
    public static Value property_get_image(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERFolder.property_get_image((Zalsabex.Broker.Api.Folder)arg0) ));
    }
    public static Value property_get_is_banned(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERFolder.property_get_is_banned((Zalsabex.Broker.Api.Folder)arg0) ));
    }
    public static Value property_get_is_favorite(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERFolder.property_get_is_favorite((Zalsabex.Broker.Api.Folder)arg0) ));
    }
    /// <summary>
    /// Resolves the static (Folder, bool, Action&lt;string&gt;) overload by its exact parameter
    /// types. If that signature is not found, the array holds a null element rather than throwing.
    /// </summary>
    public static MethodBase[] method_set_is_banned()
    {
            return new MethodBase[] {
                typeof(Zalsabex.Client.brooexposure_BROKERFolder).GetMethod("method_set_is_banned", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
                    , null
                    , new System.Type[]{ typeof(Zalsabex.Broker.Api.Folder), typeof(bool), typeof(Action<string>) }
                    , null
                )
            };
    }
    /// <summary>
    /// Uses the same lookup as method_set_is_banned, but for the favorite flag.
    /// </summary>
    public static MethodBase[] method_set_is_favorite()
    {
            return new MethodBase[] {
                typeof(Zalsabex.Client.brooexposure_BROKERFolder).GetMethod("method_set_is_favorite", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
                    , null
                    , new System.Type[]{ typeof(Zalsabex.Broker.Api.Folder), typeof(bool), typeof(Action<string>) }
                    , null
                )
            };
    }
    /// <summary>
    /// Each call attaches one more Handler1 delegate. Pair it with unsubscribe on the same binding,
    /// because removal matches by target and method.
    /// </summary>
    public static void subscribe(Binding binding, object arg0)
    {
            ((Zalsabex.Broker.Api.Folder)arg0).Changed += (Action<Zalsabex.Broker.Api.Folder>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Folder>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null));
    }
    public static void unsubscribe(Binding binding, object arg0)
    {
            ((Zalsabex.Broker.Api.Folder)arg0).Changed -= (Action<Zalsabex.Broker.Api.Folder>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Folder>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null));
    }
}
