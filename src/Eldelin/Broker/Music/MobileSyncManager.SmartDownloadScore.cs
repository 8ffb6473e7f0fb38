/*
 * Carries a download score result as four settable properties: the score, its category, a base
 * score and a bonus, nested in MobileSyncManager.
 */
using System;


namespace Eldelin.Broker.Music
{
    public partial class MobileSyncManager : IDisposable
    {
        public partial class SmartDownloadScore
        {
            public double Score { get; set; }
            public string Category { get; set; }
            public double BaseScore { get; set; }
            public double Bonus { get; set; }
        }
    }
}
