using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Extracts one track's file record for the phase 2 census; done is called once with the result.
	/// </summary>
	internal interface IPhase2FileExtractor
	{
		void Extract(long trackId, Action<Phase2ExtractResult> done);
	}
}
