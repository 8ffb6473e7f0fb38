namespace Zalsabex.Audio
{
	/// <summary>
	/// Playback mode
	/// </summary>
	public enum PlayMode
	{
		/// <summary> Begin play at position 0 </summary>
		Play,
		/// <summary> Queue to begin seamlessly after end current stream </summary>
		Queue,
	}

	/// <summary>
	/// Playback pause mode
	/// </summary>
	public enum PauseMode
	{
		/// <summary>Pause</summary>
		Pause,
		/// <summary>Unpause</summary>
		Unpause,
		/// <summary>Toggle</summary>
		TogglePause,
	}

	/// <summary>
	/// Specific Soundgraph pause status.
	/// </summary>
	public enum PauseStatus
	{
		/// <summary>Pause</summary>
		Pause,
		/// <summary>Unpause</summary>
		Unpause,
	}

	/// <summary>
	/// Playback feedback types.
	/// </summary>
	public enum PlayFeedbackType
	{
		/// <summary>Track is loading</summary>
		Loading,
		/// <summary>Track is paused at start</summary>
		StartPaused,
		/// <summary>Track is playing. Follow with PlayFeedbackType.Time messages for status updates</summary>
		Playing,
		/// <summary>Track length</summary>
		Length,
		/// <summary>Track progress</summary>
		Time,
		/// <summary>Track stopped because user requested transport stop.</summary>
		StoppedUser,
		/// <summary>Track stopped because it completed playing (according to metadata-based length)</summary>
		StoppedNaturally,
		/// <summary>Track stopped because it did not have enough content to complete normally. The track might be 
		/// corrupt, have an invalid length, a stream provider might have encountered an error, etc.</summary>
		StoppedUnderrun,
		/// <summary>Track continued to next track normally because of Queue operation.</summary>
		OnToNext,
		/// <summary>Track stopped specifically because it had a corrupt response.</summary>
		StoppedCorruptMedia,
		/// <summary>Track stopped specifically because it codec is unsupported.</summary>
		StoppedMissingCodec,
		/// <summary>Track stopped specifically because media could not be received fast enough to maintain playback</summary>
		StoppedMediaTooSlow,
		/// <summary>Track stopped because of an error that is not covered by a more specific feedback.</summary>
		StoppedError,
		/// <summary>Track stopped because it failed to open.</summary>
		StoppedOpenFailed,
		/// <summary>Track stopped because the user is logged out.</summary>
		StoppedLoggedOut,
		/// <summary>Track additionaly format info</summary>
		Info,
		/// <summary>Client was unxpectedly lost when track was playing.</summary>
		StoppedLostEndpoint,
		/// <summary>Client endpoint was released by backend.</summary>
		StoppedEndpointReleased,
		/// <summary>Track has automatically paused, likely because it is being controlled from a device that is not capable 
		/// of gapless transitions.</summary>
		ResumeRequired,
		/// <summary>Device opening failed.</summary>
		StoppedDeviceOpenFailed,
		/// <summary>Failure due to device in use.</summary>
		StoppedDeviceInUse,
		/// <summary>Failed to initialzie device.</summary>
		StoppedDeviceInitFailed,
		/// <summary>Request device sleep.</summary>
		RequestSuspend,
		/// <summary>Track was suspended to relieve memory pressure.</summary>
		SuspendedDueMemoryPressure,
		/// <summary>Track was cleared from the player.</summary>
		Cleared,
		/// <summary>Track stopped from the control side of the endpoint.</summary>
		StoppedControl,
		/// <summary>A seek could not be carried out.</summary>
		SeekError,
	}

	/// <summary>
	/// Supported dither types
	/// </summary>
	[System.Flags]
	public enum Dither : int
	{
		/// <summary> TPDF The standard. </summary>
		TPDF = 0,
		/// <summary> NONE Don't apply dither </summary>
		None = 1,
		/// <summary> Flag required when selecting None option when dithering to bit depth lower than existing</summary>
		FORCE_FLAG = 0x8000000,
	}
}
