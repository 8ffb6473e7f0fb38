/*
 * Declares the keepalive window for web display zones registered with the API registry.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.roonapi")]
public interface IZalsabexApiRegistryBits : ITypedBitGroup
{
	/// <summary>
	/// Clamp(3, int.MaxValue) enforces the three-second floor: a value of 1 becomes 3, while the
	/// default of 20 passes unchanged.
	/// </summary>
	[Bit("How long a web display zone may go without sending any message before the Zalsabex API registry reaps its connection. The window is wider than the one ordinary extensions get. WPE-based browsers on display hardware can have their event loop starved for several seconds by a compositor stall while the now-playing view paints, and they cannot answer pings meanwhile. Values below three seconds are raised to three seconds, so that a healthy connection is never reaped before a ping can return. The value is read when a display registers, so a change reaches only displays that connect after it.")]
	[Unit("s")]
	[Clamp(3, int.MaxValue)]
	int DisplayKeepaliveSeconds { get => 20; }
}
