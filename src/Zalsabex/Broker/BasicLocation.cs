/*
 * Holds a location whose name, online flag and offline reason are copied wholesale from a
 * BasicLocationData record by the constructor and by Update. Each getter reads its value through
 * Read. It has no storage config and refuses removal and both kinds of editing.
 */
using System;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker
{
    public class BasicLocation : LocationBase<BasicLocation>
    {
        private bool _isonline;
        private string _name;
        private string _offlinereason;
        
        public BasicLocation(BasicLocationData data)
            : base(data.LocationId, data.Type)
        {
            Update(data);
        }

        public override bool SupportsRemove { get { return false; } }
        public override bool SupportsLocationEdit { get { return false; } }
        public override bool SupportsOptionsEdit { get { return false; } }

        protected override BasicLocation Copy()
        {
            return (BasicLocation)base.MemberwiseClone();
        }

        #region API

        /// <summary>
        /// Returns true only when the online state flipped. For example, wasonline true with
        /// location.IsOnline false gives true, while a rename alone gives false. Changed fires on
        /// every call, whether or not anything differs.
        /// </summary>
        internal bool Update(BasicLocationData location)
        {
            WriteBarrier();
            var wasonline = IsOnline;
            _name = location.Name;
            _isonline = location.IsOnline;
            _offlinereason = location.OfflineReason;
            OnChanged();

            return wasonline != IsOnline;
        }

        #endregion

        #region Core.Broker.Proxy.Location implementation

        public override Boolean IsOnline { get { return Read(self => self._isonline); } }
        public override String Name { get { return Read(self => self._name); } }
        public override String OfflineReason { get { return Read(self => self._offlinereason); } }
        /// <summary>
        /// With no config, DisplayName can only come from Name, and FocusDisplayName takes its Name
        /// branch.
        /// </summary>
        public override StorageConfig Config { get { return null; } }

        #endregion
    }
}
