/*
 * Conversion element with source and target sample rates and a modulator name; String here is the
 * same type as string.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PcmToDsdSignalPathElement
	{
		// Accessors
		// --- Metadata ---
		int FromSampleRate
		{
			get;
		}
		int ToSampleRate
		{
			get;
		}
		String Modulator
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
