/*
 * Exposes AuxFile members to the Zendazo runtime. Each getter casts the untyped target to a
 * Zalsabex type, reads one property or calls a static helper on brooexposure_BROKERAuxFile, and
 * wraps the boxed result with binding.MakeDynamic. The method_ entries do not call anything. They
 * return reflected MethodBase handles to static helpers, and the caller makes the call. subscribe
 * and unsubscribe attach the binding's Handler1 to the file's Changed event and detach it again,
 * so they are meant to be called in pairs with the same binding.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_AuxFile
{
    public static Value property_get_url(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).Url ));
    }
    public static Value property_get_type(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).Type ));
    }
    public static Value property_get_title(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).Title ));
    }
    public static Value property_get_subtitle(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).Subtitle ));
    }
    /// <summary>
    /// The cast is to AuxFileBase rather than AuxFile, so any object that casts to AuxFileBase is
    /// accepted here. The other AuxFileBase and FolderItem getters follow the same rule.
    /// </summary>
    public static Value property_get_source(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileBase)arg0 ).Source ));
    }
    public static Value property_get_modification_time(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).ModificationTime ));
    }
    public static Value property_get_image_properties(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).ImageProperties ));
    }
    public static Value property_get_file_size(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).FileSize ));
    }
    /// <summary>
    /// This value is computed, not read. It comes from the static helper
    /// brooexposure_BROKERAuxFile.property_get_file_name, which is given the cast file.
    /// </summary>
    public static Value property_get_file_name(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERAuxFile.property_get_file_name((Zalsabex.Broker.Api.AuxFile)arg0) ));
    }
    public static Value property_get_file_key(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).FileKey ));
    }
    public static Value property_get_document_properties(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).DocumentProperties ));
    }
    public static Value property_get_creation_time(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFile)arg0 ).CreationTime ));
    }
    public static Value property_get_content_location(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).ContentLocation ));
    }
    public static Value property_get_broker(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileBase)arg0 ).Broker ));
    }
    public static Value property_get_aux_file_id(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.AuxFileBase)arg0 ).AuxFileId ));
    }
    /// <summary>
    /// Looks up the helper among public and non-public statics by its exact signature (AuxFile,
    /// float, float, float). If no overload matches, GetMethod returns null and the array's single
    /// element is null.
    /// </summary>
    public static MethodBase[] method_get_spec()
    {
            return new MethodBase[] {
                typeof(Zalsabex.Client.Models.brooexposure_BROKERAuxFile).GetMethod("method_get_spec", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
                    , null
                    , new System.Type[]{ typeof(Zalsabex.Broker.Api.AuxFile), typeof(float), typeof(float), typeof(float) }
                    , null
                )
            };
    }
    /// <summary>
    /// Uses the same lookup as method_get_spec, matching a single AuxFile parameter.
    /// </summary>
    public static MethodBase[] method_open()
    {
            return new MethodBase[] {
                typeof(Zalsabex.Client.Models.brooexposure_BROKERAuxFile).GetMethod("method_open", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
                    , null
                    , new System.Type[]{ typeof(Zalsabex.Broker.Api.AuxFile) }
                    , null
                )
            };
    }
    /// <summary>
    /// Builds an Action&lt;AuxFile&gt; bound to this binding's Handler1(object), and the event
    /// argument reaches the handler as object. Each call adds one more handler, so subscribing
    /// twice makes Handler1 run twice per Changed.
    /// </summary>
    public static void subscribe(Binding binding, object arg0)
    {
            ((Zalsabex.Broker.Api.AuxFile)arg0).Changed += (Action<Zalsabex.Broker.Api.AuxFile>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AuxFile>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null));
    }
    /// <summary>
    /// A freshly built delegate still matches the one added by subscribe, because delegates with
    /// the same target and method compare equal. This method must receive the same binding instance
    /// that was used to subscribe.
    /// </summary>
    public static void unsubscribe(Binding binding, object arg0)
    {
            ((Zalsabex.Broker.Api.AuxFile)arg0).Changed -= (Action<Zalsabex.Broker.Api.AuxFile>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.AuxFile>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null));
    }
}
