namespace Zendazo.Api
{
    /// <summary>
    /// The password rule's serialize-time mask: a secret widget's text never leaves the
    /// process in the operation log, a redacted rule file, or a shared recipe. Single
    /// source for the sites this string crosses those paths, so save and reopen agree.
    /// </summary>
    internal static class SecretMask
    {
        /// <summary>What a masked field reads as anywhere it serializes.</summary>
        public const string Placeholder = "***";

        /// <summary>
        /// True when the writer must mask its text: a secret widget writing its
        /// "text" property. Other properties of the widget stay uncensored.
        /// </summary>
        public static bool Masks(bool secretWidget, string property)
        {
            // The property name is compared ordinally, so only exactly "text" is masked; "Text"
            // stays uncensored.
            return secretWidget && property == "text";
        }
    }
}
