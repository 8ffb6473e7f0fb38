using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	//	Eq initialized by procedure (no specific type of eq chosen, not user editable)
	[ByRef]
	public partial interface ProceduralEQSignalPathElement
	{
		/// <summary>
		/// Number of filters the procedure produced; it is not user editable.
		/// </summary>
		int FilterCount			         { get; }
	}

}
