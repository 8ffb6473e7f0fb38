/*
 * Gives scripts a view of each kind of audio device through one static class per device type. Each
 * class is tagged with Extension naming the device type. Its ExposeProperty and ExposeMethod
 * attributes pair a snake_case name with a member of that device. Its own static methods take the
 * device as their first parameter and are named property_get_<name> or method_<name>; they add a
 * fixed type tag, stub values for fields the device lacks, or adapters for asynchronous calls. The
 * adapters turn the device's ResultCallback results into plain callbacks that carry the status as
 * a string, plus a zone, flag, text or object where one applies.
 */
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Only the members listed in these attributes are mapped to real WelratraAudioDevice members.
    /// Serial, config URL and output name are not among them, so the stub getters below supply
    /// them.
    /// </summary>
    [Extension(typeof(WelratraAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("model", "Model")]
    [ExposeProperty("ip_address", "IPAddress")]
    [ExposeProperty("version", "Version")]
    [ExposeProperty("common_config", "CommonConfig")]
    [ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
    [ExposeProperty("disable_volume", "DisableVolume")]
    [ExposeMethod("set_disable_volume", "SetDisableVolume")]
    public static class brooexposure_WelratraAudioDevice
    {
        /// <summary>
        /// A fixed type tag lets scripts tell device kinds apart. Changing it breaks any script
        /// that compares against "welratra".
        /// </summary>
        public static string property_get_type(WelratraAudioDevice device) { return "welratra"; }
        /// <summary>
        /// Adapts enabling and disabling to a script callback of (status text, zone). On enable,
        /// the zone is read from the returned Endpoint through ValueOrNull. On disable there is no
        /// endpoint, so the zone is always null.
        /// </summary>
        public static void method_set_enabled(WelratraAudioDevice device, bool enable, Action<string /*status*/, Zone /*zone*/> cb_result)
        {
            if (enable)
            {
                device.Enable(new ResultCallback<Endpoint>(result => { cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone)); }));
            }
            else
            {
                // Both branches of the success check pass the same arguments, so the callback sees
                // the same shape whether disabling succeeds or fails. Only the status string tells
                // the two apart.
                device.Disable(new ResultCallback(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                    else
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                }));
            }
        }

        /// <summary>
        /// Config URL, serial and output name all read as null for this device type. Scripts must
        /// treat null as "not available".
        /// </summary>
        public static string property_get_config_url(WelratraAudioDevice device) { return null; }
        public static string property_get_serial(WelratraAudioDevice device) { return null; }
        public static string property_get_output_name(WelratraAudioDevice device) { return null; }

        /// <summary>
        /// Status and error message are empty strings, not null. A script comparing against null
        /// will not see them as missing.
        /// </summary>
        public static string property_get_status(WelratraAudioDevice device) { return ""; }
        public static string property_get_error_message(WelratraAudioDevice device) { return ""; }
    }

    /// <summary>
    /// Unlike the Welratra mapping, this one also maps serial and the sample-rate-multiplier and
    /// bits-per-sample settings. Each setting comes as a supports flag, a current value, a list of
    /// supported values and a setter.
    /// </summary>
    [Extension(typeof(GalvelinAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("model", "Model")]
    [ExposeProperty("ip_address", "IPAddress")]
    [ExposeProperty("version", "Version")]
    [ExposeProperty("serial", "Serial")]
    [ExposeProperty("common_config", "CommonConfig")]
    [ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
    [ExposeProperty("disable_volume", "DisableVolume")]
    [ExposeMethod("set_disable_volume", "SetDisableVolume")]
    [ExposeProperty("supports_max_sample_rate_multiplier", "SupportsMaxSampleRateMultiplier")]
    [ExposeProperty("max_sample_rate_multiplier", "MaxSampleRateMultiplier")]
    [ExposeProperty("supported_max_sample_rate_multipliers", "SupportedMaxSampleRateMultipliers")]
    [ExposeMethod("set_max_sample_rate_multiplier", "SetMaxSampleRateMultiplier")]
    [ExposeProperty("supports_max_bits_per_sample", "SupportsMaxBitsPerSample")]
    [ExposeProperty("max_bits_per_sample", "MaxBitsPerSample")]
    [ExposeProperty("supported_max_bits_per_sample", "SupportedMaxBitsPerSample")]
    [ExposeMethod("set_max_bits_per_sample", "SetMaxBitsPerSample")]
    public static class brooexposure_GalvelinAudioDevice
    {
        /// <summary>
        /// Scripts compare against this type tag, as with the other device kinds, so its text must
        /// stay stable.
        /// </summary>
        public static string property_get_type(GalvelinAudioDevice device) { return "galvelin"; }
        /// <summary>
        /// Follows the same enable/disable adapter shape as the other device kinds. The zone is
        /// taken from the Endpoint on enable and is null on disable.
        /// </summary>
        public static void method_set_enabled(GalvelinAudioDevice device, bool enable, Action<string /*status*/, Zone /*zone*/> cb_result)
        {
            if (enable)
            {
                device.Enable(new ResultCallback<Endpoint>(result => { cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone)); }));
            }
            else
            {
                device.Disable(new ResultCallback(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                    else
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                }));
            }
        }

        /// <summary>
        /// GALVELIN exposes a real serial but no setup page or output name.
        /// </summary>
        public static string property_get_config_url(GalvelinAudioDevice device) { return null; }
        /// <summary>
        /// The output name is null even though serial is mapped to a real device member.
        /// </summary>
        public static string property_get_output_name(GalvelinAudioDevice device) { return null; }

        /// <summary>
        /// Empty strings are returned rather than null, matching the other stubbed device kinds.
        /// </summary>
        public static string property_get_status(GalvelinAudioDevice device) { return ""; }
        public static string property_get_error_message(GalvelinAudioDevice device) { return ""; }
    }

    /// <summary>
    /// Serial and config URL are mapped to real CastAudioDevice members here. Only the output name,
    /// status and error message are stubbed below.
    /// </summary>
    [Extension(typeof(CastAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("model", "Model")]
    [ExposeProperty("serial", "Serial")]
    [ExposeProperty("version", "Version")]
    [ExposeProperty("ip_address", "IPAddress")]
    [ExposeProperty("common_config", "CommonConfig")]
    [ExposeProperty("config_url", "ConfigUrl")]
    [ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
    [ExposeProperty("disable_volume", "DisableVolume")]
    [ExposeMethod("set_disable_volume", "SetDisableVolume")]
    public static class brooexposure_CastAudioDevice
    {
        /// <summary>
        /// This is the type tag for this device kind; scripts compare against the literal text.
        /// </summary>
        public static string property_get_type(CastAudioDevice device) { return "cast"; }
        /// <summary>
        /// Enable reports the zone of the resulting Endpoint. Disable always reports a null zone,
        /// whatever the outcome.
        /// </summary>
        public static void method_set_enabled(CastAudioDevice device, bool enable, Action<string /*status*/, Zone /*zone*/> cb_result)
        {
            if (enable)
            {
                device.Enable(new ResultCallback<Endpoint>(result => { cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone)); }));
            }
            else
            {
                device.Disable(new ResultCallback(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                    else
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                }));
            }
        }

        /// <summary>
        /// Output name is the only string property stubbed to null for this type. Config URL,
        /// serial and version come from the device.
        /// </summary>
        public static string property_get_output_name(CastAudioDevice device) { return null; }

        /// <summary>
        /// Status and error message are always empty strings for this device kind.
        /// </summary>
        public static string property_get_status(CastAudioDevice device) { return ""; }
        public static string property_get_error_message(CastAudioDevice device) { return ""; }
    }

    /// <summary>
    /// Compared with the other mappings, this one also maps vendor and room_name. Config URL,
    /// version and serial are read from the device, so none of them are stubbed.
    /// </summary>
    [Extension(typeof(SongcastDirectAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("model", "Model")]
    [ExposeProperty("vendor", "Vendor")]
    [ExposeProperty("ip_address", "IPAddress")]
    [ExposeProperty("common_config", "CommonConfig")]
    [ExposeProperty("config_url", "ConfigUrl")]
    [ExposeProperty("version", "Version")]
    [ExposeProperty("serial", "Serial")]
    [ExposeProperty("room_name", "RoomName")]
    [ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
    [ExposeProperty("disable_volume", "DisableVolume")]
    [ExposeMethod("set_disable_volume", "SetDisableVolume")]
    public static class brooexposure_SongcastDirectAudioDevice
    {
        /// <summary>
        /// The tag contains an underscore ("songcast_direct"). Scripts must match it exactly.
        /// </summary>
        public static string property_get_type(SongcastDirectAudioDevice device) { return "songcast_direct"; }
        /// <summary>
        /// The zone is read from the Endpoint only on the enable path. The disable path passes null
        /// in both its branches.
        /// </summary>
        public static void method_set_enabled(SongcastDirectAudioDevice device, bool enable, Action<string /*status*/, Zone /*zone*/> cb_result)
        {
            if (enable)
            {
                device.Enable(new ResultCallback<Endpoint>(result => { cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone)); }));
            }
            else
            {
                device.Disable(new ResultCallback(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                    else
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                }));
            }
        }

        /// <summary>
        /// Output name is stubbed as null, and status and error message below as empty strings.
        /// </summary>
        public static string property_get_output_name(SongcastDirectAudioDevice device) { return null; }

        public static string property_get_status(SongcastDirectAudioDevice device) { return ""; }
        public static string property_get_error_message(SongcastDirectAudioDevice device) { return ""; }
    }

    /// <summary>
    /// This mapping adds AirPlay-specific fields: a separate airplay_version and the password and
    /// verification requirement flags. Enabling needs a password argument, unlike every other
    /// device kind in this file.
    /// </summary>
    [Extension(typeof(AirPlayAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("model", "Model")]
    [ExposeProperty("ip_address", "IPAddress")]
    [ExposeProperty("airplay_version", "AirPlayVersion")]
    [ExposeProperty("requires_password", "RequiresPassword")]
    [ExposeProperty("requires_verification", "RequiresVerification")]
    [ExposeProperty("common_config", "CommonConfig")]
    [ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
    [ExposeProperty("disable_volume", "DisableVolume")]
    [ExposeMethod("set_disable_volume", "SetDisableVolume")]
    public static class brooexposure_AirPlayAudioDevice
    {
        /// <summary>
        /// This is the type tag for AirPlay devices.
        /// </summary>
        public static string property_get_type(AirPlayAudioDevice device) { return "airplay"; }

        /// <summary>
        /// Reports true only when the call succeeded and the returned value is also true. The
        /// &amp;&amp; short-circuits, so Value is never read after a failed call.
        /// </summary>
        public static void method_start_pin(AirPlayAudioDevice device, Action<string /*status*/, bool /*success*/> cb_result)
        {
            device.StartPin(new ResultCallback<bool>(result => cb_result(result.Status.ToString(), result.IsSuccess && result.Value)));

        }

        /// <summary>
        /// The password is passed straight to Enable. Any checking of an empty or null password
        /// happens outside these lines.
        /// </summary>
        public static void method_set_enabled(AirPlayAudioDevice device, bool enable, string password, Action<string /*status*/, Zone /*zone*/> cb_result)
        {
            if (enable)
            {
                device.Enable(password, new ResultCallback<Endpoint>(result =>
                {
                    // Runs before the script callback, so alerts are updated before the script
                    // reacts. The success flag, the device's IP and name, and the endpoint name
                    // (null on failure) are all passed along. The null-conditional chain skips the
                    // call entirely if the root or its alert list is missing.
                    RootBase.Instance?.AlertList?.DismissAnsweredByEnable(result.IsSuccess, device.IPAddress, device.Name, result.ValueOrNull(e => e.Name)); //? in case broker has been possibly uninitialized

                    // The zone comes from the Endpoint when one was returned, so a failed enable
                    // yields a null zone.
                    cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone));
                }));
            }
            else
            {
                // Disabling does not use the password. The callback again gets a null zone in both
                // branches.
                device.Disable(new ResultCallback(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                    else
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                }));
            }
        }

        /// <summary>
        /// Version is stubbed as null because this mapping carries its version under
        /// airplay_version instead.
        /// </summary>
        public static string property_get_config_url(AirPlayAudioDevice device) { return null; }
        public static string property_get_serial(AirPlayAudioDevice device) { return null; }
        public static string property_get_version(AirPlayAudioDevice device) { return null; }
        public static string property_get_output_name(AirPlayAudioDevice device) { return null; }

        /// <summary>
        /// Status and error message are always empty strings here.
        /// </summary>
        public static string property_get_status(AirPlayAudioDevice device) { return ""; }
        public static string property_get_error_message(AirPlayAudioDevice device) { return ""; }
    }

    /// <summary>
    /// This is the smallest mapping. Its ip_address is mapped to the device's Hostname member, not
    /// to an IPAddress member, so scripts may get a host name in that field.
    /// </summary>
    [Extension(typeof(HQPlayerAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("ip_address", "Hostname")]
    [ExposeProperty("common_config", "CommonConfig")]
    public static class brooexposure_HQPlayerAudioDevice
    {
        public static string property_get_config_url(HQPlayerAudioDevice device) { return null; }
        /// <summary>
        /// Type and model are fixed strings rather than values read from the device.
        /// </summary>
        public static string property_get_type(HQPlayerAudioDevice device) { return "hqplayer"; }
        public static string property_get_model(HQPlayerAudioDevice device) { return "HQPlayer"; }
        public static string property_get_output_name(HQPlayerAudioDevice device) { return null; }
        public static string property_get_serial(HQPlayerAudioDevice device) { return null; }
        public static string property_get_version(HQPlayerAudioDevice device) { return null; }

        /// <summary>
        /// Always reports enabled. The class has no set_enabled method, so scripts cannot toggle
        /// this device type.
        /// </summary>
        public static bool property_get_is_enabled(HQPlayerAudioDevice device) { return true; }
        public static string property_get_status(HQPlayerAudioDevice device) { return ""; }
        public static string property_get_error_message(HQPlayerAudioDevice device) { return ""; }

        /// <summary>
        /// The removal result is discarded by an empty callback. The script gets no status back and
        /// cannot tell whether removal succeeded.
        /// </summary>
        public static void method_remove(HQPlayerAudioDevice device) { device.Remove(new ResultCallback(_ => { })); }
    }

    /// <summary>
    /// Describes the machine that hosts RAAT outputs: its identity, versions and the list of
    /// devices it hosts.
    /// </summary>
    [Extension(typeof(RaatServer))]
    [ExposeProperty("ip_address", "IPAddress")]
    [ExposeProperty("machine_name", "MachineName")]
    [ExposeProperty("machine_id", "MachineId")]
    [ExposeProperty("os_version", "OSVersion")]
    [ExposeProperty("vendor", "Vendor")]
    [ExposeProperty("model", "Model")]
    [ExposeProperty("config_version", "ConfigVersion")]
    [ExposeProperty("raat_version", "RaatVersion")]
    [ExposeProperty("devices", "Devices")]
    public static class brooexposure_RaatServer
    {
        /// <summary>
        /// Forwards only the status string of the refresh. Any change shows up through the exposed
        /// properties afterwards.
        /// </summary>
        public static void method_refresh(RaatServer server, Action<string /*status*/> cb_result)
        {
            server.Refresh(new ResultCallback(result => cb_result(result.Status.ToString())));
        }
    }

    /// <summary>
    /// Maps a device hosted by a RaatServer. sub_type is mapped to the device's Type member because
    /// the script name "type" is taken by the fixed tag below. Status and error message are mapped
    /// to real members here, not stubbed.
    /// </summary>
    [Extension(typeof(RaatServerAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("local_unique_id", "LocalUniqueId")]
    [ExposeProperty("global_unique_id", "GlobalUniqueId")]
    [ExposeProperty("sub_type", "Type")]
    [ExposeProperty("interface_name", "InterfaceName")]
    [ExposeProperty("vendor", "Vendor")]
    [ExposeProperty("raat_server", "RaatServer")]
    [ExposeProperty("is_system_output", "IsSystemOutput")]
    [ExposeProperty("private_to_machine_id", "PrivateToMachineId")]
    [ExposeProperty("status", "Status")]
    [ExposeProperty("error_message", "ErrorMessage")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("is_configured", "IsConfigured")]
    [ExposeProperty("common_config", "CommonConfig")]
    [ExposeProperty("is_secondary_driver", "IsSecondaryDriver")]
    [ExposeProperty("is_usb_device", "IsUsbDevice")]
    [ExposeProperty("is_sink_connected", "IsSinkConnected")]
    [ExposeProperty("is_hdmi_port", "IsHdmiPort")]
    public static class brooexposure_RaatServerAudioDevice
    {
        public static string property_get_config_url(RaatServerAudioDevice device) { return null; }
        public static string property_get_type(RaatServerAudioDevice device) { return "raatserver"; }
        /// <summary>
        /// The IP address is taken from the owning server, so this getter depends on RaatServer
        /// being set. A null server would throw NullReferenceException.
        /// </summary>
        public static string property_get_ip_address(RaatServerAudioDevice device) { return device.RaatServer.IPAddress; }
        public static string property_get_output_name(RaatServerAudioDevice device) { return null; }

        /// <summary>
        /// Follows the same adapter as the other device kinds. The zone comes from the Endpoint on
        /// enable and is always null on disable.
        /// </summary>
        public static void method_set_enabled(RaatServerAudioDevice device, bool enable, Action<string /*status*/, Zone /*zone*/> cb_result)
        {
            if (enable)
            {
                device.Enable(new ResultCallback<Endpoint>(result => { cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone)); }));
            }
            else
            {
                device.Disable(new ResultCallback(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                    else
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                }));
            }
        }
        /// <summary>
        /// Forwards only the status text of the retry, with no other payload.
        /// </summary>
        public static void method_retry(RaatServerAudioDevice device, Action<string /*status*/> cb_result)
        {
            device.Retry(new ResultCallback(result => cb_result(result.Status.ToString())));
        }

        public static string property_get_version(RaatServerAudioDevice device) { return null; }
        public static string property_get_serial(RaatServerAudioDevice device) { return null; }

        /// <summary>
        /// The JSON text is handed over only on success. On failure the script gets null with the
        /// status, never a partial value.
        /// </summary>
        public static void method_get_config(RaatServerAudioDevice device, Action<string /*status*/, string /*json*/> cb_result)
        {
            device.GetConfig(new ResultCallback<string>(result => cb_result(result.Status.ToString(), (result.IsSuccess ? result.Value : null))));
        }

        /// <summary>
        /// The options string is passed through unchanged. The config info object is null unless
        /// the call succeeded.
        /// </summary>
        public static void method_get_config_info(RaatServerAudioDevice device, string options, Action<string /*status*/, RaatServerAudioDeviceConfigInfo /*config_info*/> cb_result)
        {
            device.GetConfigInfo(options, new ResultCallback<RaatServerAudioDeviceConfigInfo>(result => cb_result(result.Status.ToString(), (result.IsSuccess ? result.Value : null))));
        }

        /// <summary>
        /// The JSON is sent as given, and only the status comes back. Validating the text is left
        /// to the device.
        /// </summary>
        public static void method_set_config(RaatServerAudioDevice device, string json, Action<string /*status*/> cb_result)
        {
            device.SetConfig(json, new ResultCallback(result => cb_result(result.Status.ToString())));
        }
    }

    // This is the richest mapping. Each tunable setting is exposed as a supports flag, a current
    // value, a setter and, for multipliers and bit depths, a list of supported values. Output name
    // is mapped to a real member here.
    [Extension(typeof(RaatAudioDevice))]
    [ExposeProperty("endpoint", "Endpoint")]
    [ExposeProperty("output_name", "OutputName")]
    [ExposeProperty("vendor", "Vendor")]
    [ExposeProperty("model", "Model")]
    [ExposeProperty("serial", "Serial")]
    [ExposeProperty("raat_version", "RaatVersion")]
    [ExposeProperty("version", "Version")]
    [ExposeProperty("ip_address", "IPAddress")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("is_not_certified", "IsNotCertified")]
    [ExposeProperty("supports_force_exit", "SupportsForceExit")]
    [ExposeMethod("force_exit", "ForceExit")]
    [ExposeProperty("supports_disable_volume", "SupportsDisableVolume")]
    [ExposeProperty("disable_volume", "DisableVolume")]
    [ExposeMethod("set_disable_volume", "SetDisableVolume")]
    [ExposeProperty("supports_resync_delay", "SupportsResyncDelay")]
    [ExposeProperty("resync_delay", "ResyncDelay")]
    [ExposeMethod("set_resync_delay", "SetResyncDelay")]
    [ExposeProperty("supports_max_sample_rate_multiplier", "SupportsMaxSampleRateMultiplier")]
    [ExposeProperty("max_sample_rate_multiplier", "MaxSampleRateMultiplier")]
    [ExposeProperty("supported_max_sample_rate_multipliers", "SupportedMaxSampleRateMultipliers")]
    [ExposeMethod("set_max_sample_rate_multiplier", "SetMaxSampleRateMultiplier")]
    [ExposeProperty("supports_max_dsd_sample_rate_multiplier", "SupportsMaxDsdSampleRateMultiplier")]
    [ExposeProperty("supported_max_dsd_sample_rate_multipliers", "SupportedMaxDsdSampleRateMultipliers")]
    [ExposeProperty("max_dsd_sample_rate_multiplier", "MaxDsdSampleRateMultiplier")]
    [ExposeMethod("set_max_dsd_sample_rate_multiplier", "SetMaxDsdSampleRateMultiplier")]
    [ExposeProperty("supports_max_bits_per_sample", "SupportsMaxBitsPerSample")]
    [ExposeProperty("max_bits_per_sample", "MaxBitsPerSample")]
    [ExposeProperty("supported_max_bits_per_sample", "SupportedMaxBitsPerSample")]
    [ExposeMethod("set_max_bits_per_sample", "SetMaxBitsPerSample")]
    [ExposeProperty("common_config", "CommonConfig")]
    [ExposeProperty("supports_sync_adjustment", "SupportsSyncAdjustment")]
    [ExposeProperty("sync_adjustment", "SyncAdjustment")]
    [ExposeMethod("set_sync_adjustment", "SetSyncAdjustment")]
    [ExposeProperty("supports_clock_master_priority", "SupportsClockMasterPriority")]
    [ExposeProperty("clock_master_priority", "ClockMasterPriority")]
    [ExposeMethod("set_clock_master_priority", "SetClockMasterPriority")]
    public static class brooexposure_RaatAudioDevice
    {
        public static string property_get_config_url(RaatAudioDevice device)
        {
            if (device.ConfigUrl != null)
            {
                if (device.ConfigUrl.Contains("__SELF__"))
                {
                    // RootBase.Instance itself is not null-checked here, unlike the AirPlay alert
                    // call, so this getter relies on the root being initialized.
                    if (RootBase.Instance.Broker != null)
                    {
                        if (RootBase.Instance.Broker == RootBase.Instance.LocalBroker)
                        {
                            return device.ConfigUrl.Replace("__SELF__", "127.0.0.1");
                        }
                        else
                        {
                            // The remote broker is looked up by BrokerId among every remote broker
                            // the local broker knows. It may not be listed yet, which is the null
                            // case below.
                            var broker = RootBase.Instance.LocalBroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(x => x.BrokerId == RootBase.Instance.Broker.BrokerId);
                            if (broker != null)
                            {
                                return device.ConfigUrl.Replace("__SELF__", broker.IPAddressForUrl);
                            }
                            else
                            {
                                return null; //!! not found yet
                            }
                        }
                    }
                    else
                    {
                        return null; //!! not found yet
                    }
                }
                else
                {
                    // URLs without the placeholder are returned unchanged.
                    return device.ConfigUrl;
                }
            }
            else
            {
                return null;
            }
        }
        public static string property_get_type(RaatAudioDevice device) { return "raat"; }

        // For this type, the script-visible name is the vendor/model text rather than a device
        // name member.
        public static string property_get_name(RaatAudioDevice device) { return property_get_vendor_model(device); }
        // Uses VendorModel when it is non-null; otherwise joins Vendor and Model with a space, so
        // Vendor "A" and Model "B" give "A B". C# concatenation treats null as empty, so a null
        // Vendor gives " B".
        public static string property_get_vendor_model(RaatAudioDevice device) { return device.VendorModel ?? (device.Vendor + " " + device.Model); }

        // Follows the same enable/disable adapter shape as the other device kinds: zone from the
        // Endpoint on enable, null zone on disable.
        public static void method_set_enabled(RaatAudioDevice device, bool enable, Action<string /*status*/, Zone /*zone*/> cb_result)
        {
            if (enable)
            {
                device.Enable(new ResultCallback<Endpoint>(result => { cb_result(result.Status.ToString(), result.ValueOrNull(e => e.Zone)); }));
            }
            else
            {
                device.Disable(new ResultCallback(result =>
                {
                    if (result.IsSuccess)
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                    else
                    {
                        cb_result(result.Status.ToString(), null);
                    }
                }));
            }
        }

        // Status and error message are stubbed as empty strings, unlike RaatServerAudioDevice,
        // which maps both to real members.
        public static string property_get_status(RaatAudioDevice device) { return ""; }
        public static string property_get_error_message(RaatAudioDevice device) { return ""; }
    }
}
