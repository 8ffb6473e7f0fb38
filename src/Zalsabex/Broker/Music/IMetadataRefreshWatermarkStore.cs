using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Where the metadata refresh keeps the time it last ran to.
	/// </summary>
	internal interface IMetadataRefreshWatermarkStore
	{
		DateTime? Read();
		void Write(DateTime when);
	}
}
