/*
 * Reports whether duplicate-object tracing is enabled. The flag comes from the
 * zalsabex.broker.core.trace_for_duplicates_objects setting bit, with false passed as the fallback
 * to GetBool.
 */
using Base;
using Eldelin.Broker.Interfaces;
using Metadata.Messages;
using Zalsabex.Media;
using Eldelin.Broker.Music.Recents;
using Eldelin.Sharing.Core;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        #region member variables
        private Bit _bit_profile_duplicate_objects = Bits.Get( "zalsabex.broker.core.trace_for_duplicates_objects" );
        #endregion member variables

        #region Properties
        public bool BitProfileDuplicateObjectsEnabled
        {
            get
            {
                return _bit_profile_duplicate_objects.GetBool(false);
            }
        }
        #endregion Properties
    }
}
