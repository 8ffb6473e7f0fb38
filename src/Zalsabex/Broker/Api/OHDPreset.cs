/*
 * A preset linked to its product both by ProductId and by the Product object. It also holds
 * convolution and parametric equalizer items, and Changed passes the preset.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface OHDPreset
	{
		// Accessors
		// --- Metadata ---
		string PresetType
		{
			get;
		}
		string PresetId
		{
			get;
		}
		string Author
		{
			get;
		}
		string Link
		{
			get;
		}
		string Details
		{
			get;
		}
		string ProductId
		{
			get;
		}
		OHDProduct Product
		{
			get;
		}
		ConvolutionItem Convolution
		{
			get;
		}
		ParametricEqualizerItem ParametricEqualizer
		{
			get;
		}
		// Methods
		// Events
		event Action<OHDPreset> Changed;
	}
	#endregion
}
