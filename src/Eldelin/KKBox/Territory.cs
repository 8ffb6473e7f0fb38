namespace Eldelin.KKBox
{
    /// <summary>
    /// Available Territories
    /// </summary>
    public enum Territory
    {
        /// <summary>
        /// Taiwan
        /// </summary>
        TW, 

        /// <summary>
        /// Hong Kong
        /// </summary>
        HK, 

        /// <summary>
        /// Japan
        /// </summary>
        JP, 

        /// <summary>
        /// Singapore
        /// </summary>
        SG, 

        /// <summary>
        /// Malaysia
        /// </summary>
        MY
    }
}
