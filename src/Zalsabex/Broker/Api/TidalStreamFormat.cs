using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// TIDAL stream qualities.
    /// </summary>
    public enum TidalStreamFormat
    {
        /// <summary>
        /// HiResLossless is the first member.
        /// </summary>
        HiResLossless,
        /// <summary>
        /// HiRes follows it.
        /// </summary>
        HiRes,
        /// <summary>
        /// Lossless is the third member.
        /// </summary>
        Lossless,
        /// <summary>
        /// High is the fourth member.
        /// </summary>
        High,
        /// <summary>
        /// Low is the fifth member.
        /// </summary>
        Low,
        /// <summary>
        /// None is the last of the original members.
        /// </summary>
        None,
        /// <summary>
        /// The service's achievable and basic lossless levels; added after None so the earlier
        /// values keep their numbers.
        /// </summary>
        AchievableLossless,
        BasicLossless,
    }
}
