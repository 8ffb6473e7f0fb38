namespace Eldelin.KKBox
{
    /// <summary>
    /// Various utility functions
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Convert our Territory enumeration Into the string used by the KKBOX api
        /// </summary>
        public static string ToApiString( this Territory val )
        {
            // Enum member names are already the two-letter codes, so ToString gives "TW" etc.; a
            // cast of an undefined numeric value would yield digits instead.
            return val.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Convert our api strings into our Territory enumeration
        /// </summary>
        public static Territory StringToTerritory( this string val )
        {
            // Matching is exact and case-sensitive: "tw" throws. A null string also reaches the
            // default branch and throws.
            switch ( val )
            {
                case "TW": return Territory.TW;
                case "HK": return Territory.HK;
                case "JP": return Territory.JP;
                case "SG": return Territory.SG;
                case "MY": return Territory.MY;
                default: throw new System.InvalidOperationException( "Did not recognize '" + val + "' as a valid KKBOX territory" );
            }
        }
    }
}
