/*
 * Extends AudioDevice with an endpoint id, pairing state, network and version strings, and device
 * settings. Pair and Unpair report through callbacks, and Pair delivers an Endpoint.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	/// <summary>
	/// A Valbedor endpoint. It must be paired with a broker before it plays here.
	/// </summary>
	[ByRef]
	public interface ValbedorAudioDevice : AudioDevice
	{
		// Accessors
		// --- Metadata ---
		Guid ValbedorEndpointId
		{
			get;
		}
		bool IsPaired
		{
			get;
		}
		/// <summary>
		/// Nullable, and kept beside the IsPaired flag.
		/// </summary>
		Guid? PairedBrokerId
		{
			get;
		}
		string PairedBrokerName
		{
			get;
		}
		string IPAddress
		{
			get;
		}
		string Model
		{
			get;
		}

		string Serial
		{
			get;
		}
		string UpdateVersion
		{
			get;
		}
		string DisplayVersion
		{
			get;
		}
		Endpoint Endpoint
		{
			get;
		}
		// Methods
		void Pair(ResultCallback<Endpoint> cb_result);
		void Unpair(ResultCallback cb_result);
		// --- Setters ---
		bool SupportsResyncDelay
		{
			get;
		}
		double ResyncDelay
		{
			get;
		}
		/// <summary>
		/// Returns nothing and takes no callback, unlike Pair; SupportsResyncDelay is exposed
		/// beside it.
		/// </summary>
		void SetResyncDelay(double delay);
		AudioDeviceCommonConfig CommonConfig
		{
			get;
		}
		bool SupportsDisableVolume
		{
			get;
		}
		bool DisableVolume
		{
			get;
		}
		/// <summary>
		/// Same shape as SetResyncDelay, with SupportsDisableVolume beside it.
		/// </summary>
		void SetDisableVolume(bool enabled);
		// Events
		event Action<ValbedorAudioDevice> Changed;
	}
	#endregion
}
