/*
 * Reports remote access readiness: addresses, router support for UPnP, NAT-PMP and PCP, Tailscale
 * status and the current port. A reason string is given when remote access is not ready.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Mobile
	{
		// Accessors
		// --- State ---
		bool IsSupported
		{
			get;
		}
		RemoteAccessStatus RemoteAccessStatus
		{
			get;
		}
		PortSelectMode PortSelectMode
		{
			get;
		}
		string LocalIPAddress
		{
			get;
		}
		string PhysicalAddress
		{
			get;
		}
		string ExternalIPAddress
		{
			get;
		}
		string ExternalIPv6Address
		{
			get;
		}
		string RouterExternalIPAddress
		{
			get;
		}
		string ReasonForNotReady
		{
			get;
		}
		TailscaleStatus TailscaleStatus
		{
			get;
		}
		bool RouterSupportsUPnP
		{
			get;
		}
		bool RouterSupportsNatPmp
		{
			get;
		}
		bool RouterSupportsPCP
		{
			get;
		}
		/// <summary>
		/// Nullable, and SetCurrentPort also accepts null, so having no port is a valid value.
		/// </summary>
		int? CurrentPort
		{
			get;
		}
		// Methods
		void SetCurrentPort(int? value, ResultCallback cb_result);
		/// <summary>
		/// Takes no arguments; its outcome arrives through the callback.
		/// </summary>
		void VerifyPortForward(ResultCallback cb_result);
		// Events
		event Action<Mobile> Changed;
	}
	#endregion
}
