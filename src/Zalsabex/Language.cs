namespace Zalsabex
{
	/// <summary>
	/// A user interface language the engine offers: its tag, the key its strings and the saved
	/// default are stored under, and its names for display.
	/// </summary>
	public class Language
	{
		public string Tag { get; set; }
		public string KeyName { get; set; }
		public string DisplayNativeName { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// The translation is not finished.
		/// </summary>
		public bool Beta { get; set; }
	}
}
