using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// A storage backend that resolves a file key to its local path; done is called with null when it has none.
	/// </summary>
	internal interface IPhase2PathBackend
	{
		void GetLocalPath(long fileKey, Action<string> done);
	}
}
