using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The background-work window as the metadata refresh reads it.
	/// </summary>
	internal interface IMetadataRefreshSchedule
	{
		bool SchedulingEnabled { get; }
		bool IsWithinWindow { get; }
		bool ShouldSchedule(TimeSpan time_past_due);
	}
}
