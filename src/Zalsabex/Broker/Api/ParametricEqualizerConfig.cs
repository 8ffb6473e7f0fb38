/*
 * Shared base for equalizer configs: a Spec whose setter takes an apply flag, plus preset loading
 * and reset, all through callbacks.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface ParametricEqualizerConfig
	{
		// Accessors
		// --- State ---
		ParametricEqualizerSpec Spec
		{
			get;
		}
		void SetSpec(ParametricEqualizerSpec spec, bool apply, ResultCallback cb_result);
		// Methods
		void LoadPreset(ParametricEqualizerPreset preset, ResultCallback cb_result);
		void ResetToDefault(ResultCallback cb_result);
		// Events (no interface)
	}
	#endregion
}
