namespace Zalsabex.Broker.Api
{
	//  WARNING --- PLEASE UPDATE WHEN YOU ADD NEW ONES
	//  some new values for play actioins are sent to the service directly so they aren't checked
	//  structures where the play action may be selected need to be updated to pass validation
	// 	currently message.maketrackslibraryplayrequest and makepreviewplayrequest
	public enum PlayAction
	{
		/// <summary>
		/// None is zero and so is the default value; any new member must also be added where play
		/// requests are validated.
		/// </summary>
		None,
		PlayedTracks,
		PlayedChannel,
		PlayedPreviewUrls,
		PlayedLocalFiles,
		SwimStarted,
		FailedInMeasurementMode,
		ChannelCannotPlay
	}
}
