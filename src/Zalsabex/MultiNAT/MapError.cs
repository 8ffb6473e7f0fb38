namespace Zalsabex.MultiNAT
{
	/// <summary>
	/// Represents the current status of one or more port mapper
	/// </summary>
	public enum MapError
	{
		/// <summary>
		/// None is 0 and the next four members are 1 to 4. From ControlURLNotInDeviceDescription
		/// onward the values are explicit and leave gaps. The members from 100 up form a separate
		/// range from the lower codes.
		/// </summary>
		None,
		FailedToDetermineLocalIP,
		NetworkTraceFailed,
		NoUPnPRoutersFound,
		CGNATDetected,
		ControlURLNotInDeviceDescription 	= 10,
		RouterControlUrlNotFound			= 11,
		ConflictInMappingEntry				= 15,
		UnexpectedUPnPControlResponse		= 16,
		UnexpectedError						= 20,
		NoNATDetected                       = 100,
		PartialNetworkTrace                 = 101,
		FailedToGetExternalIP               = 102,
		PublicIPReachedUnexpectedly         = 103,
	}
}
