using System;
using System.Diagnostics.CodeAnalysis;
using Base;
using MsgMetadata = Eldelin.Msg.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
	public class TrackRightsData
	{
		public bool AllowStreaming;
		public DateTime? StreamingStartDate;
		public DateTime? StreamingEndDate;

		/// <summary>
		/// Leaves streaming disallowed and both dates null.
		/// </summary>
		public TrackRightsData()
		{
		}

		public TrackRightsData(Eldelin.Msg.Metadata.TidalTrackCopyright copyright)
		{
			AllowStreaming = copyright.AllowStreaming;
			// A date missing in the message stays null. A date that is present is converted to
			// UTC.
			if (copyright.StreamingStartDate != null) {
				StreamingStartDate = copyright.StreamingStartDate.ToUtcDateTime();
			}
			if (copyright.StreamingEndDate != null) {
				StreamingEndDate = copyright.StreamingEndDate.ToUtcDateTime();
			}
		}

		public override string ToString()
		{
			return $"TidalCopyright[AllowStreaming={AllowStreaming}, StreamingStartDate={StreamingStartDate}, StreamingEndDate={StreamingEndDate}]";
		}
	}
}
