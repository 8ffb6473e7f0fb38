/*
 * Describes an audio device's common settings in two shapes. The info form reports which options
 * the device supports, with each Supports flag beside the value it governs and, for several
 * options, a Supported list of allowed choices. The edit form holds requested changes: it uses
 * nullable values and explicit Clear flags, and it changes source controls through separate add
 * and remove lists rather than one full list. Every class here is a plain property holder with no
 * checks, so nothing ties a value to its Supports flag or its allowed list.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal ]
	public sealed class RaatServerAudioDeviceConfigInfo
	{
		public String DeviceInfo { get; set; }
		public String ConfigInfo { get; set; }
		public String Config { get; set; }
	}

	[ByVal]
	public sealed class AudioDeviceCommonConfigInfo
	{
		public AudioDeviceCommonConfigInfo ()
		{
			// Only ExternalSourceControls is preset. SupportedOutputChannels,
			// SupportedOutputMixing, SupportedMQACapabilities and SupportedAutoSleepSecondsValues
			// start null.
			this.ExternalSourceControls = new List<ExternalSourceControl> ();
		}

		public bool SupportsExternalVolumeControl { get; set; }
		public ExternalVolumeControl ExternalVolumeControl { get; set; }
		public bool SupportsExternalSourceControl { get; set; }
		public IList<ExternalSourceControl> ExternalSourceControls { get; set; }
		public bool SupportsOutputChannels { get; set; }
		public IList<string> SupportedOutputChannels { get; set; }
		public string OutputChannels { get; set; }
		public bool SupportsSwapRearAndSurroundChannels { get; set; }
		public bool SwapRearAndSurroundChannels { get; set; }
		public bool SupportsEnableStereoChannelMapping { get; set; }
		public bool EnableStereoChannelMapping { get; set; }
		public bool SupportsOutputMixing { get; set; }
		public IList<string> SupportedOutputMixing { get; set; }
		public string OutputMixing { get; set; }
		public bool SupportsMQACapabilities { get; set; }
		public string MQACapabilities { get; set; }
		public IList<string> SupportedMQACapabilities { get; set; }
		public bool SupportsEnableMQACoreDecoder { get; set; }
		public bool EnableMQACoreDecoder { get; set; }
		public bool SupportsAutoSleepSeconds { get; set; }
		public IList<int> SupportedAutoSleepSecondsValues { get; set; }
		/// <summary>
		/// Nullable, with the allowed values listed in SupportedAutoSleepSecondsValues above.
		/// </summary>
		public int? AutoSleepSeconds { get; set; }
	}

	[ByVal]
	public sealed class AudioDeviceCommonConfigEdit
	{
		public AudioDeviceCommonConfigEdit ()
		{
			// Both lists start empty, so an edit that touches no source controls can leave them
			// alone.
			this.AddExternalSourceControls = new List<ExternalSourceControl> ();
			this.RemoveExternalSourceControls = new List<ExternalSourceControl> ();
		}

		/// <summary>
		/// This Clear flag sits beside ExternalVolumeControl, so a null control and a request to
		/// clear it are separate cases.
		/// </summary>
		public bool ClearExternalVolumeControl { get; set; }
		public ExternalVolumeControl ExternalVolumeControl { get; set; }
		public bool ClearExternalSourceControls { get; set; }
		public IList<ExternalSourceControl> AddExternalSourceControls { get; set; }
		public IList<ExternalSourceControl> RemoveExternalSourceControls { get; set; }
		public string OutputChannels { get; set; }
		/// <summary>
		/// A null bool? here, unlike the info form's plain bool, lets the edit omit this setting.
		/// </summary>
		public bool? SwapRearAndSurroundChannels { get; set; }
		public bool? EnableStereoChannelMapping { get; set; }
		public string OutputMixing { get; set; }
		public string MQACapabilities { get; set; }
		public bool? EnableMQACoreDecoder { get; set; }
		/// <summary>
		/// ClearAutoSleepSeconds sits beside a nullable AutoSleepSeconds, so leaving the value null
		/// and asking to clear it are different requests.
		/// </summary>
		public bool ClearAutoSleepSeconds { get; set; }
		public int? AutoSleepSeconds { get; set; }
	}
}
