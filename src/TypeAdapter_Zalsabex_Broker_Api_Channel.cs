/*
 * Adapts Zalsabex.Broker.Api.Channel objects for the Zendazo runtime. Three getters (languages,
 * import_date, is_ad_free) route through static helpers on
 * Zalsabex.Client.Models.brooexposure_Channel, and the rest read a Channel property directly. Both
 * paths wrap the result with binding.MakeDynamic. subscribe and unsubscribe attach and detach the
 * binding's Handler1 method on the channel's Changed event. A binding therefore stays attached
 * until unsubscribe is called with the same binding and channel.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_Channel {
    /// <summary>
    /// Goes through brooexposure_Channel rather than reading Channel directly. import_date and
    /// is_ad_free below do the same, so their values depend on that helper class.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_languages(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_Channel.property_get_languages((Zalsabex.Broker.Api.Channel)obj));
    }
    public static Zendazo.Runtime.Value property_get_import_date(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_Channel.property_get_import_date((Zalsabex.Broker.Api.Channel)obj));
    }
    public static Zendazo.Runtime.Value property_get_is_ad_free(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_Channel.property_get_is_ad_free((Zalsabex.Broker.Api.Channel)obj));
    }
    /// <summary>
    /// From here down, each getter reads the like-named Channel property and wraps it unchanged. A
    /// null obj throws NullReferenceException on the property access, and a non-Channel object
    /// throws InvalidCastException at the cast.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_website(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Website);
    }
    public static Zendazo.Runtime.Value property_get_type(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Type);
    }
    public static Zendazo.Runtime.Value property_get_streams(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Streams);
    }
    public static Zendazo.Runtime.Value property_get_name(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Name);
    }
    public static Zendazo.Runtime.Value property_get_location(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Location);
    }
    public static Zendazo.Runtime.Value property_get_keywords(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Keywords);
    }
    public static Zendazo.Runtime.Value property_get_is_in_library(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).IsInLibrary);
    }
    public static Zendazo.Runtime.Value property_get_is_explicit(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).IsExplicit);
    }
    public static Zendazo.Runtime.Value property_get_is_editable(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).IsEditable);
    }
    public static Zendazo.Runtime.Value property_get_is_deletable(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).IsDeletable);
    }
    public static Zendazo.Runtime.Value property_get_image(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Image);
    }
    /// <summary>
    /// has_advertising reads the HasAdvertising property directly, whereas is_ad_free goes through
    /// the helper, so the two values are not read from the same place.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_has_advertising(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).HasAdvertising);
    }
    public static Zendazo.Runtime.Value property_get_frequency(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Frequency);
    }
    public static Zendazo.Runtime.Value property_get_description(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Description);
    }
    public static Zendazo.Runtime.Value property_get_content_location(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).ContentLocation);
    }
    public static Zendazo.Runtime.Value property_get_channel_id(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).ChannelId);
    }
    public static Zendazo.Runtime.Value property_get_categories(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Categories);
    }
    public static Zendazo.Runtime.Value property_get_band(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.Channel)obj).Band);
    }

    /// <summary>
    /// Delegate.CreateDelegate binds the instance method Binding.Handler1(object) to this binding,
    /// producing an Action&lt;Channel&gt; whose Channel argument is passed to the object parameter.
    /// Handler1 is found among public and non-public instance methods by its exact (object)
    /// parameter list. Each call adds another handler, so subscribing twice makes Handler1 run
    /// twice per Changed event.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) {
        ((Zalsabex.Broker.Api.Channel)obj).Changed += (Action<Zalsabex.Broker.Api.Channel>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Channel>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal works because delegates built from the same target and the same method compare
    /// equal. The freshly created delegate therefore matches the one added in subscribe. Each call
    /// removes one matching handler, and a call with nothing attached leaves the event unchanged.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) {
        ((Zalsabex.Broker.Api.Channel)obj).Changed -= (Action<Zalsabex.Broker.Api.Channel>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Channel>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }

}
