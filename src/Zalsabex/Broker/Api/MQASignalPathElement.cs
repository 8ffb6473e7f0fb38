/*
 * Describes an MQA stage in the signal path; the output values are nullable, and
 * OriginalSampleRate is text while OutputSampleRate is an int.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface MQASignalPathElement
	{
		// Accessors
		// --- Metadata ---
		string Subtype
		{
			get;
		}
		string LightState
		{
			get;
		}
		string OriginalSampleRate
		{
			get;
		}
		int? OutputSampleRate
		{
			get;
		}
		int? OutputBitsPerSample
		{
			get;
		}
		bool? OutputHasMQASignalling
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
