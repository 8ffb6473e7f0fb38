using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	/// <summary>
	/// Progress of metadata improvement; IsStalledOnNetwork marks a pause while waiting for the
	/// network.
	/// </summary>
	[ByRef]
	public interface MetadataImprovementStatus : BackgroundStatusWithProgress
	{
		// Accessors
		// --- State ---
		MetadataImprovementState State
		{
			get;
		}
		bool IsStalledOnNetwork
		{
			get;
		}
		// Methods (overrides)
		// Methods
		// Events (overrides)
	}
	#endregion
}
