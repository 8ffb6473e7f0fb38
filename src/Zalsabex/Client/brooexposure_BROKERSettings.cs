/*
 * Exposes the broker's settings object to the scripting layer, mostly by direct attribute mapping
 * of properties and setters. The methods here cover the cases that need adapting. Some setters
 * have callbacks that take no result. The machine name falls back to its default. The
 * background-work schedule is kept by the broker as seconds after midnight but is read and set
 * here in whole hours.
 */
using System;
using Zendazo;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zendazo.Runtime;

namespace Zalsabex.Client
{
  [Extension (typeof (Zalsabex.Broker.Api.Settings)),
   ExposeProperty ("enable_valbedor_streaming_supported", "EnableValbedorStreamingSupported"),
   ExposeProperty ("enable_valbedor_streaming_default", "EnableValbedorStreamingDefault"),
    ExposeProperty ("enable_valbedor_streaming", "EnableValbedorStreaming"), ExposeMethod ("set_enable_valbedor_streaming", "SetEnableValbedorStreaming"),
    ExposeProperty ("bits_editor_allowed", "BitsEditorAllowed"), ExposeProperty ("bits_editor_enabled", "BitsEditorEnabled"),
    ExposeMethod ("set_bits_editor_enabled", "SetBitsEditorEnabled"), ExposeProperty ("bits_override_count", "BitsOverrideCount"),
    ExposeProperty ("enable_squeezebox_supported", "EnableSqueezeboxSupported"), ExposeProperty ("enable_squeezebox_default", "EnableSqueezeboxDefault"),
    ExposeProperty ("enable_squeezebox", "EnableSqueezebox"), ExposeMethod ("set_enable_squeezebox", "SetEnableSqueezebox"),
    ExposeProperty ("analysis_supported", "AnalysisSupported"), ExposeProperty ("analysis_speed_default", "AnalysisSpeedDefault"),
    ExposeProperty ("analysis_speed", "AnalysisSpeed"), ExposeMethod ("set_analysis_speed", "SetAnalysisSpeed"),
    ExposeProperty ("ondemand_analysis_speed_supported", "OnDemandAnalysisSpeedSupported"), ExposeProperty ("ondemand_analysis_speed_default", "OnDemandAnalysisSpeedDefault"),
    ExposeProperty ("ondemand_analysis_speed", "OnDemandAnalysisSpeed"), ExposeMethod ("set_ondemand_analysis_speed", "SetOnDemandAnalysisSpeed"),
    ExposeProperty ("parallel_analysis_supported", "ParallelAnalysisSupported"),
    ExposeProperty ("parallel_analysis_default", "ParallelAnalysisDefault"),
    ExposeProperty ("parallel_analysis", "ParallelAnalysis"), ExposeProperty ("parallel_analysis_max_value", "ParallelAnalysisMaxValue"),
    ExposeMethod ("set_parallel_analysis", "SetParallelAnalysis"),
    ExposeProperty ("machine_name", "MachineName"), ExposeProperty ("machine_name_default", "MachineNameDefault"),
    ExposeProperty ("device_class", "DeviceClass"), ExposeProperty ("device_type", "DeviceType"), ExposeProperty ("enable_server_supported", "EnableServerSupported"),
    ExposeProperty ("enable_server_default", "EnableServerDefault"), ExposeProperty ("enable_server", "EnableServer"), ExposeMethod ("set_enable_server", "SetEnableServer"), 
    ExposeProperty ("updates_supported", "UpdatesSupported"), ExposeProperty ("update_mode_default", "UpdateModeDefault"), ExposeProperty ("update_mode", "UpdateMode"), 
    ExposeProperty ("network_has_squeezebox_activity", "NetworkHasSqueezeboxActivity"),
    ExposeProperty ("background_work_scheduled_start_hour", "BackgroundWorkScheduledStartHour"),
    ExposeProperty ("background_work_scheduled_end_hour", "BackgroundWorkScheduledEndHour"),
    ExposeProperty ("background_work_scheduling_disabled", "BackgroundWorkSchedulingDisabled"),
    ExposeMethod ("set_background_work_scheduling_disabled", "SetBackgroundWorkSchedulingDisabled")
  ]
  public static class brooexposure_BROKERSettings {
    // The broker result is discarded, and cb is called with no arguments once the broker answers.
    public static void method_set_machine_name (Zalsabex.Broker.Api.Settings o, string name, Action cb) {
      o.SetMachineName (name, res => cb ());
    }
    // Same pattern as set_machine_name: the result is dropped and cb gets nothing.
    public static void method_set_update_mode (Zalsabex.Broker.Api.Settings o, UpdateMode mode, Action cb) {
      o.SetUpdateMode (mode, res => cb ());
    }
    // Falls back to MachineNameDefault only when MachineNameBase is null; an empty string is
    // returned as it is.
    public static string property_get_machine_name_base (Zalsabex.Broker.Api.Settings o) {
      return o.MachineNameBase == null ? o.MachineNameDefault : o.MachineNameBase;
    }
    public static int property_get_background_work_scheduled_start_hour(Zalsabex.Broker.Api.Settings o){
      // Integer division truncates, so 5400 seconds (01:30) reads as hour 1, and an hour set here
      // reads back unchanged.
      return o.BackgroundWorkScheduledStartSecondsAfterMidnight / 3600;
    }
    public static int property_get_background_work_scheduled_end_hour(Zalsabex.Broker.Api.Settings o){
      // Same truncation as the start hour; 82800 reads as 23.
      return o.BackgroundWorkScheduledEndSecondsAfterMidnight  / 3600;
    }
    // Converts whole hours to seconds after midnight, so 22 gives 79200 and 6 gives 21600. The
    // values go to the broker as they are, and no completion callback is offered.
    public static void method_set_background_work_schedule(Zalsabex.Broker.Api.Settings o, int startHour, int endHour){
      var startSecondsAfterMidnight = startHour * 3600;
      var endSecondsAfterMidnight = endHour * 3600;
      o.SetBackgroundWorkSchedule(startSecondsAfterMidnight, endSecondsAfterMidnight);
    }
  }
}
