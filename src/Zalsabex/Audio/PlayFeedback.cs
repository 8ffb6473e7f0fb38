namespace Zalsabex.Audio
{
	/// <summary>
	/// Immutable report; which fields carry meaning depends on FeedbackType, and the rest keep
	/// their defaults.
	/// </summary>
	public class PlayFeedback
	{
		/// <summary>
		/// Outcome of a play feedback
		/// </summary>
		public readonly PlayFeedbackType FeedbackType;
		/// <summary>
		/// Time in milliseconds
		/// </summary>
		public readonly int SeekMilliseconds;
		/// <summary>
		/// Length in milliseconds
		/// </summary>
		public readonly int? LengthMilliseconds;
		/// <summary>
		/// Stream info name
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// Stream info value
		/// </summary>
		public readonly string Value;
		/// <summary>
		/// Specific stop reason
		/// </summary>
		public readonly string Reason;

		/// <summary/>
		public PlayFeedback(PlayFeedbackType type, string name = null, string value = null, string reason = null,
							int seekms = 0, int? lengthms = 0)
		{
			FeedbackType = type;
			SeekMilliseconds = seekms;
			// lengthms defaults to 0, not null, so a null length only appears when a caller passes
			// one explicitly.
			LengthMilliseconds = lengthms;
			Name = name;
			Value = value;
			Reason = reason;
		}
		
		/// <summary/>
		public override string ToString()
		{
			// Only Info, Time and Length include payload in the text; every other type prints just
			// its enum name.
			if (FeedbackType == PlayFeedbackType.Info)
				return "Info(" + Name + "=" + Value + ")";
			if (FeedbackType == PlayFeedbackType.Time)
				return "Time(" + SeekMilliseconds.ToString() + ")";
			if (FeedbackType == PlayFeedbackType.Length)
				return "Length(" + LengthMilliseconds.ToString() + ")";
			return FeedbackType.ToString();
		}
	}
}
