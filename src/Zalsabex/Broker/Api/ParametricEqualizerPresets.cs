/*
 * The preset list with delete, rename and save. Save takes any ParametricEqualizerConfig, so both
 * PEQParametricEqualizer and ParametricEqualizerItem can be saved under a name.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface ParametricEqualizerPresets
	{
		// Accessors
		// --- State ---
		DataList<ParametricEqualizerPreset> Presets
		{
			get;
		}
		void Delete(ParametricEqualizerPreset preset, ResultCallback cb_result);
		void Rename(ParametricEqualizerPreset preset, string new_name, ResultCallback cb_result);
		void Save(ParametricEqualizerConfig container, string name, ResultCallback cb_result);
		// Methods
		// Events
	}
	#endregion
}
