namespace QuameRio
{
	/// <summary>
	/// Text for formatted labels, where '[' opens a format tag and a backslash makes the next
	/// character literal (Caltevia.ComplexTextLayout).
	/// </summary>
	public static class TextUtils
	{
		/// <summary>
		/// Plain text made safe to put inside formatted text: backslashes and '[' are shown as
		/// they are instead of starting an escape or a tag.
		/// </summary>
		public static string Escape(string s)
		{
			if (string.IsNullOrEmpty(s))
				return s;
			return s.Replace("\\", "\\\\").Replace("[", "\\[");
		}
	}
}
