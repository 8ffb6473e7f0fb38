using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface ProfileListening
	{
		// Note that the last day in this case in some sense may be incomplete.
		DataList<int> DailyPlayTimeMinutes          { get; }
		/// <summary>
		/// Holds the date for each entry in the daily and weekly lists at the same position.
		/// </summary>
		DataList<DateTime> Dates                    { get; }
		// There is a corresponding weekly play time for each day, but the value is not updated every day. 
		// This value will be updated when a new week's data becomes available.
		DataList<int> WeeklyPlayTimeMinutes         { get; }
		/// <summary>
		/// Total over the whole range, not over the latest week.
		/// </summary>
		int TotalPlayTimeMinutes                    { get; }
		
		//
		// Routines for viewing max values.
		//
		int MaxDailyPlayTimeMinutes                 { get; }
		int MaxWeeklyPlayTimeMinutes                { get; }

		//
		// Routines for viewing breakdowns.
		//
		void GetDetails(int firstdayidx, int lastdayidx, ResultCallback<ProfileListeningDetails> cb_result);
		
		/// <summary>
		/// Call when finished so the statistics object can be released.
		/// </summary>
		void Discard();

		event Action<ProfileListening> Changed;
	}
}
