/*
 * Exposes the properties, methods and change events of Settings, ZalsabexApi, Radio and
 * ChannelStream to the Zendazo runtime through static adapter classes. Each getter takes a Binding
 * and an untyped target, casts the target, reads one value (directly or through a static helper in
 * a brooexposure class) and wraps it with binding.MakeDynamic. The method entries don't invoke
 * anything. They return one-element MethodBase arrays found by reflection, either static helpers
 * that take the target as their first argument or instance setters on Settings. subscribe and
 * unsubscribe attach and detach the binding's Handler1 on the target's Changed event, and
 * unsubscribe needs the same Binding instance that subscribe received.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

namespace Zendazo.Adapters
{
    /// <summary>
    /// Two access styles are mixed here. Three getters and the first three setter entries go
    /// through static helpers on Zalsabex.Client.brooexposure_BROKERSettings, while the rest read
    /// Settings properties directly or bind Settings instance methods.
    /// </summary>
    public static class TypeAdapter_Zalsabex_Broker_Api_Settings
    {
        /// <summary>
        /// The value comes from a static helper that takes the Settings instance as its argument,
        /// not from a Settings property. The cast throws InvalidCastException if target is another
        /// type, before the helper is reached.
        /// </summary>
        public static Value property_get_background_work_scheduled_end_hour(Binding binding, object target)
        {
            return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERSettings.property_get_background_work_scheduled_end_hour(((Settings)target)));
        }
        public static Value property_get_background_work_scheduled_start_hour(Binding binding, object target)
        {
            return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERSettings.property_get_background_work_scheduled_start_hour(((Settings)target)));
        }
        /// <summary>
        /// The base name comes from the helper, whereas MachineName and MachineNameDefault further
        /// down are plain property reads.
        /// </summary>
        public static Value property_get_machine_name_base(Binding binding, object target)
        {
            return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERSettings.property_get_machine_name_base(((Settings)target)));
        }
        /// <summary>
        /// The direct-read pattern is cast target, read one property, wrap the result in a runtime
        /// Value with MakeDynamic. The getters below repeat it with one property each and never
        /// write to Settings.
        /// </summary>
        public static Value property_get_updates_supported(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).UpdatesSupported);
        }
        /// <summary>
        /// Supported, default and current values are separate getters. Each call reads
        /// independently, so if Settings changes between calls the three values are not a
        /// consistent snapshot.
        /// </summary>
        public static Value property_get_update_mode_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).UpdateModeDefault);
        }
        public static Value property_get_update_mode(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).UpdateMode);
        }
        public static Value property_get_parallel_analysis_supported(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).ParallelAnalysisSupported);
        }
        /// <summary>
        /// The maximum is exposed read-only. The adapter does no range check against it, because
        /// the setter entry below just binds SetParallelAnalysis(int).
        /// </summary>
        public static Value property_get_parallel_analysis_max_value(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).ParallelAnalysisMaxValue);
        }
        public static Value property_get_parallel_analysis_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).ParallelAnalysisDefault);
        }
        public static Value property_get_parallel_analysis(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).ParallelAnalysis);
        }
        public static Value property_get_ondemand_analysis_speed_supported(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).OnDemandAnalysisSpeedSupported);
        }
        public static Value property_get_ondemand_analysis_speed_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).OnDemandAnalysisSpeedDefault);
        }
        public static Value property_get_ondemand_analysis_speed(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).OnDemandAnalysisSpeed);
        }
        public static Value property_get_network_has_squeezebox_activity(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).NetworkHasSqueezeboxActivity);
        }
        public static Value property_get_machine_name_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).MachineNameDefault);
        }
        public static Value property_get_machine_name(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).MachineName);
        }
        public static Value property_get_enable_squeezebox_supported(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableSqueezeboxSupported);
        }
        public static Value property_get_enable_squeezebox_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableSqueezeboxDefault);
        }
        public static Value property_get_enable_squeezebox(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableSqueezebox);
        }
        public static Value property_get_enable_server_supported(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableServerSupported);
        }
        public static Value property_get_enable_server_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableServerDefault);
        }
        public static Value property_get_enable_server(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableServer);
        }
        public static Value property_get_enable_valbedor_streaming_supported(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableValbedorStreamingSupported);
        }
        public static Value property_get_enable_valbedor_streaming_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableValbedorStreamingDefault);
        }
        public static Value property_get_enable_valbedor_streaming(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).EnableValbedorStreaming);
        }
        public static Value property_get_device_type(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).DeviceType);
        }
        public static Value property_get_device_class(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).DeviceClass);
        }
        public static Value property_get_bits_override_count(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).BitsOverrideCount);
        }
        /// <summary>
        /// Enabled and allowed are separate reads. Only SetBitsEditorEnabled has a setter entry in
        /// this class; there is none for the allowed flag.
        /// </summary>
        public static Value property_get_bits_editor_enabled(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).BitsEditorEnabled);
        }
        public static Value property_get_bits_editor_allowed(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).BitsEditorAllowed);
        }
        /// <summary>
        /// This flag is read directly. The related start and end hours come from the helper and are
        /// set together, as two ints, through method_set_background_work_schedule.
        /// </summary>
        public static Value property_get_background_work_scheduling_disabled(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).BackgroundWorkSchedulingDisabled);
        }
        public static Value property_get_analysis_supported(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).AnalysisSupported);
        }
        public static Value property_get_analysis_speed_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).AnalysisSpeedDefault);
        }
        public static Value property_get_analysis_speed(Binding binding, object target)
        {
            return binding.MakeDynamic(((Settings)target).AnalysisSpeed);
        }
        /// <summary>
        /// Returns a method rather than calling it: a one-element array holding the static helper
        /// found by name and the parameter list (Settings, int, int). Because Settings is the
        /// helper's first parameter, the invoker must pass the target explicitly. If nothing
        /// matches, GetMethod returns null and the array holds that null.
        /// </summary>
        public static MethodBase[] method_set_background_work_schedule()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_BROKERSettings).GetMethod("method_set_background_work_schedule", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Settings), typeof(int), typeof(int) }, null) };
        }
        /// <summary>
        /// The Action parameter type is part of the lookup, so a helper whose last parameter is a
        /// different delegate type would not be selected.
        /// </summary>
        public static MethodBase[] method_set_update_mode()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_BROKERSettings).GetMethod("method_set_update_mode", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Settings), typeof(UpdateMode), typeof(Action) }, null) };
        }
        /// <summary>
        /// The parameter list is (Settings, string, Action), the same shape as
        /// method_set_update_mode but with a string value.
        /// </summary>
        public static MethodBase[] method_set_machine_name()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_BROKERSettings).GetMethod("method_set_machine_name", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Settings), typeof(string), typeof(Action) }, null) };
        }
        /// <summary>
        /// This lookup is on Settings itself with BindingFlags.Instance. The returned method is
        /// invoked on the target with just the int, unlike the static helpers above, which take
        /// Settings as an extra leading argument.
        /// </summary>
        public static MethodBase[] method_set_parallel_analysis()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetParallelAnalysis", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(int) }, null) };
        }
        /// <summary>
        /// SetOnDemandAnalysisSpeed and SetAnalysisSpeed further down both take one AnalysisSpeed,
        /// so only the method name tells the two lookups apart.
        /// </summary>
        public static MethodBase[] method_set_ondemand_analysis_speed()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetOnDemandAnalysisSpeed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(AnalysisSpeed) }, null) };
        }
        /// <summary>
        /// The bool setters that follow (squeezebox, server, streaming, bits editor, scheduling)
        /// all use the same single-bool signature and likewise differ only by name.
        /// </summary>
        public static MethodBase[] method_set_enable_squeezebox()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetEnableSqueezebox", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null) };
        }
        public static MethodBase[] method_set_enable_server()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetEnableServer", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null) };
        }
        public static MethodBase[] method_set_enable_valbedor_streaming()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetEnableValbedorStreaming", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null) };
        }
        public static MethodBase[] method_set_bits_editor_enabled()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetBitsEditorEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null) };
        }
        public static MethodBase[] method_set_background_work_scheduling_disabled()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetBackgroundWorkSchedulingDisabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null) };
        }
        public static MethodBase[] method_set_analysis_speed()
        {
            return new MethodBase[] { typeof(Settings).GetMethod("SetAnalysisSpeed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(AnalysisSpeed) }, null) };
        }
        /// <summary>
        /// Delegate.CreateDelegate binds Handler1(object) on this binding as an
        /// Action&lt;Settings&gt;; the object parameter can receive the Settings argument. If
        /// Handler1 is not found, GetMethod returns null and CreateDelegate throws
        /// ArgumentNullException before anything is attached.
        /// </summary>
        public static void subscribe(Binding binding, object target)
        {
            ((Settings)target).Changed += (Action<Settings>)Delegate.CreateDelegate(typeof(Action<Settings>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
        }
        /// <summary>
        /// A fresh delegate is built instead of a stored one. Removal still works because delegates
        /// compare equal when their target and method match, so passing the Binding used in
        /// subscribe detaches one matching entry. A different Binding removes nothing and raises no
        /// error. Two subscribe calls add two entries, and both need an unsubscribe.
        /// </summary>
        public static void unsubscribe(Binding binding, object target)
        {
            ((Settings)target).Changed -= (Action<Settings>)Delegate.CreateDelegate(typeof(Action<Settings>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
        }
    }
    /// <summary>
    /// There are only two read-only getters, with no method entries and no event hooks. Changes to
    /// Extensions or Authorizations therefore produce no notification through this adapter.
    /// </summary>
    public static class TypeAdapter_Zalsabex_Broker_Api_ZalsabexApi
    {
        /// <summary>
        /// The value is passed to MakeDynamic as read, with no conversion in the adapter, whatever
        /// collection or object Extensions returns.
        /// </summary>
        public static Value property_get_extensions(Binding binding, object target)
        {
            return binding.MakeDynamic(((ZalsabexApi)target).Extensions);
        }
        public static Value property_get_authorizations(Binding binding, object target)
        {
            return binding.MakeDynamic(((ZalsabexApi)target).Authorizations);
        }
    }
    /// <summary>
    /// Every Radio method entry is a static helper on
    /// Zalsabex.Client.Models.brooexposure_BROKERRadio with the Radio target first. Most end with a
    /// delegate parameter, whose type is part of each lookup.
    /// </summary>
    public static class TypeAdapter_Zalsabex_Broker_Api_Radio
    {
        public static Value property_get_country_code(Binding binding, object target)
        {
            return binding.MakeDynamic(((Radio)target).CountryCode);
        }
        public static MethodBase[] method_add_to_library()
        {
            // Channel is written fully qualified here and in the next two lookups. Elsewhere in
            // this class it is unqualified and resolves through the Zalsabex.Broker.Api using
            // directive. The types listed must match the helper exactly.
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_add_to_library", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.Channel>), typeof(Action<string>) }, null) };
        }
        /// <summary>
        /// The parameter list is the same as method_add_to_library's, so the two lookups differ
        /// only in the helper name.
        /// </summary>
        public static MethodBase[] method_remove_from_library()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_remove_from_library", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.Channel>), typeof(Action<string>) }, null) };
        }
        /// <summary>
        /// Takes one Channel and one ChannelStream, unlike the add and remove entries above, which
        /// take a list of channels.
        /// </summary>
        public static MethodBase[] method_make_stream_default()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_make_stream_default", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(Zalsabex.Broker.Api.Channel), typeof(ChannelStream), typeof(Action<string>) }, null) };
        }
        /// <summary>
        /// The only parameter is the Radio target; this lookup lists no delegate type.
        /// </summary>
        public static MethodBase[] method_new_browse_criteria()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_new_browse_criteria", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio) }, null) };
        }
        /// <summary>
        /// The three browse entries share Radio, Profile and RadioBrowseCriteria as leading
        /// parameters. They differ in the delegate's DataList element type: RadioCategory here,
        /// string for languages, Channel for channels.
        /// </summary>
        public static MethodBase[] method_browse_categories()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_browse_categories", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(Profile), typeof(RadioBrowseCriteria), typeof(Action<string, DataList<RadioCategory>>) }, null) };
        }
        public static MethodBase[] method_browse_languages()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_browse_languages", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(Profile), typeof(RadioBrowseCriteria), typeof(Action<string, DataList<string>>) }, null) };
        }
        /// <summary>
        /// An int? sits between the criteria and the delegate, so the types array must keep that
        /// order to match.
        /// </summary>
        public static MethodBase[] method_browse_channels()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_browse_channels", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(Profile), typeof(RadioBrowseCriteria), typeof(int?), typeof(Action<string, DataList<Channel>>) }, null) };
        }
        /// <summary>
        /// The second parameter is typed object. With the default binder this matches a helper
        /// whose second parameter is declared as object; method_get_category uses the same shape.
        /// </summary>
        public static MethodBase[] method_get_channel()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_get_channel", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(object), typeof(Action<string, Channel>) }, null) };
        }
        public static MethodBase[] method_get_category()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_get_category", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(object), typeof(Action<string, RadioCategory>) }, null) };
        }
        /// <summary>
        /// Looks up the helper named constmethod_validate_url with the same parameter list as the
        /// entry below, so both entries yield the same method.
        /// </summary>
        public static MethodBase[] method_validate_url()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("constmethod_validate_url", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(string) }, null) };
        }
        /// <summary>
        /// Takes only Radio and a string, with no delegate parameter, unlike most Radio entries.
        /// </summary>
        public static MethodBase[] constmethod_validate_url()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("constmethod_validate_url", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(string) }, null) };
        }
        /// <summary>
        /// Takes a ChannelData, the same type that method_get_channel_data and
        /// method_add_channel_by_url hand to their delegates.
        /// </summary>
        public static MethodBase[] method_create_or_edit()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_create_or_edit", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(ChannelData), typeof(Action<string>) }, null) };
        }
        public static MethodBase[] method_get_channel_data()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_get_channel_data", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(Channel), typeof(Action<string, ChannelData>) }, null) };
        }
        public static MethodBase[] method_add_channel_by_url()
        {
            return new MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERRadio).GetMethod("method_add_channel_by_url", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(Radio), typeof(string), typeof(Action<string, ChannelData>) }, null) };
        }
        /// <summary>
        /// Same Handler1 binding as the Settings subscribe, typed here as Action&lt;Radio&gt; to
        /// fit Radio.Changed.
        /// </summary>
        public static void subscribe(Binding binding, object target)
        {
            ((Radio)target).Changed += (Action<Radio>)Delegate.CreateDelegate(typeof(Action<Radio>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
        }
        /// <summary>
        /// Removes the handler only when given the same Binding that subscribe received.
        /// </summary>
        public static void unsubscribe(Binding binding, object target)
        {
            ((Radio)target).Changed -= (Action<Radio>)Delegate.CreateDelegate(typeof(Action<Radio>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
        }
    }
    /// <summary>
    /// Getters and change hooks only; this class has no method entries.
    /// </summary>
    public static class TypeAdapter_Zalsabex_Broker_Api_ChannelStream
    {
        /// <summary>
        /// As with the other adapters, a target of another type throws InvalidCastException at the
        /// cast.
        /// </summary>
        public static Value property_get_url(Binding binding, object target)
        {
            return binding.MakeDynamic(((ChannelStream)target).Url);
        }
        public static Value property_get_stream_id(Binding binding, object target)
        {
            return binding.MakeDynamic(((ChannelStream)target).StreamId);
        }
        public static Value property_get_is_default(Binding binding, object target)
        {
            return binding.MakeDynamic(((ChannelStream)target).IsDefault);
        }
        public static Value property_get_is_available(Binding binding, object target)
        {
            return binding.MakeDynamic(((ChannelStream)target).IsAvailable);
        }
        public static Value property_get_format(Binding binding, object target)
        {
            return binding.MakeDynamic(((ChannelStream)target).Format);
        }
        /// <summary>
        /// Binds Handler1 as Action&lt;ChannelStream&gt;, following the same pattern as the
        /// Settings and Radio subscribe.
        /// </summary>
        public static void subscribe(Binding binding, object target)
        {
            ((ChannelStream)target).Changed += (Action<ChannelStream>)Delegate.CreateDelegate(typeof(Action<ChannelStream>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
        }
        /// <summary>
        /// Removes the handler only when given the same Binding that subscribe received; another
        /// instance leaves the handler attached.
        /// </summary>
        public static void unsubscribe(Binding binding, object target)
        {
            ((ChannelStream)target).Changed -= (Action<ChannelStream>)Delegate.CreateDelegate(typeof(Action<ChannelStream>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
        }
    }
}
