using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Finds the storage backend a phase 2 census file lives on.
	/// </summary>
	internal interface IPhase2BackendSource
	{
		bool TryGet(Guid backendId, out IPhase2PathBackend backend);
	}
}
