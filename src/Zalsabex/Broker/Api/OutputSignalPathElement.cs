/*
 * Output element of the signal path, giving its OutputSignalPathElementType, a model string and a
 * subtype.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface OutputSignalPathElement
	{
		// Accessors
		// --- State ---
		OutputSignalPathElementType OutputType
		{
			get;
		}
		string Model
		{
			get;
		}
		// --- Metadata ---
		string SubType
		{
			get;
		}
		// Methods
	}
	#endregion
}
