/*
 * Wraps a DSP configuration item implementation in a shared object tied to the transport thread
 * and keeps copies of its remove, enable-support and enabled flags. The constructor subscribes to
 * the item's Changed event and then copies the flags once. Each later item change re-runs _Update,
 * which rewrites the fields after WriteBarrier and raises this wrapper's own Changed event. API
 * readers get the flags through Read, while internal callers read the fields directly. SetEnabled
 * posts its work, updates the copy and the item, and then posts a Success callback through the
 * client context.
 */
using Zalsabex.Concurrency;
using Zalsabex;
using System;

namespace Zalsabex.Broker.Transport
{
    public class DspConfigItem : SharedObject<DspConfigItem, TransportThread>, Api.DspConfigItem
    {
        /// <summary>
        /// Implementation object that every flag copy and typed accessor comes from; it is set
        /// once, in the constructor.
        /// </summary>
        private readonly DspConfigItemImpBase _item;
        private bool _supportsremove;
        private bool _isenabled;
        private bool _supportsenabled;
        internal DspConfigItemImpBase Imp
        {
            get { return _item; }
        }
        public DspConfigItem(DspConfigItemImpBase imp)
        {
            _item = imp;
            // Every Changed from the item copies the flags again. The explicit call below fills
            // them at construction, before any event has fired.
            _item.Changed +=
                delegate (DspConfigItemImpBase _)
                {
                    _Update();
                };
            _Update();
        }
        private void _Update()
        {
            // WriteBarrier comes before the field writes, as it also does in SetEnabled before
            // _isenabled changes.
            WriteBarrier();
            _supportsremove = _item.SupportsRemove;
            _isenabled = _item.IsEnabled;
            _supportsenabled = _item.SupportsSetEnabled;
            OnChanged();
        }
        /// <summary>
        /// These internal getters read the copied fields directly, without Read, unlike the
        /// explicit interface implementations below.
        /// </summary>
        internal bool SupportsRemove
        {
            get { return _supportsremove; }
        }
        internal bool SupportsSetEnabled
        {
            get { return _supportsenabled; }
        }
        internal bool IsEnabled
        {
            get { return _isenabled; }
        }
        bool Api.DspConfigItem.SupportsRemove
        {
            get
            {
                return Read(self => self._supportsremove);
            }
        }
        bool Api.DspConfigItem.SupportsSetEnabled
        {
            get
            {
                return Read(self => self._supportsenabled);
            }
        }
        bool Api.DspConfigItem.IsEnabled
        {
            get
            {
                return Read(self => self._isenabled);
            }
        }
        /// <summary>
        /// The check and the write happen inside the posted delegate, not on the caller's side.
        /// </summary>
        public void SetEnabled(bool enabled, Base.ResultCallback cb_result)
        {
            SharedObject<DspConfigItem, TransportThread>.Post(delegate (ClientContext clientcx)
            {
                // Checks the copied flag, so the item's SetEnabled, which throws when setting is
                // unsupported, is not reached from here.
                if (!SupportsSetEnabled)
                {
                    return;
                }
                // Only a real change touches state; an unchanged value still reports Success.
                // Calling _item.SetEnabled makes the item raise Changed, which also re-runs
                // _Update through the constructor's handler.
                if (enabled != this._isenabled)
                {
                    this.WriteBarrier();
                    this._isenabled = enabled;
                    this._item.SetEnabled(enabled);
                    this.OnChanged();
                }
                clientcx.Post(delegate
                {
                    cb_result.Invoke(Base.Status.Success);
                });
            });
        }
        protected void OnChanged()
        {
            // Handlers registered under the static ChangedEvent key receive this wrapper.
            FireEvent(ChangedEvent, delegate (Action<Api.DspConfigItem> h)
            {
                h.Invoke(this);
            });
        }
        public event Action<Api.DspConfigItem> Changed
        {
            add
            {
                AddHandler<Action<Api.DspConfigItem>>(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler<Action<Api.DspConfigItem>>(ChangedEvent, value);
            }
        }
        /// <summary>
        /// Each typed accessor casts the item with as, so it returns null unless the implementation
        /// also implements that interface. For example, PEQ is non-null only when the item
        /// implements Api.PEQItem.
        /// </summary>
        public Api.SampleRateConversionItem SampleRateConversion
        {
            get
            {
                return _item as Api.SampleRateConversionItem;
            }
        }
        public Api.SpeakerSetupItem SpeakerSetup
        {
            get
            {
                return _item as Api.SpeakerSetupItem;
            }
        }
        public Api.PEQItem PEQ
        {
            get
            {
                return _item as Api.PEQItem;
            }
        }
        public Api.ConvolutionItem Convolution
        {
            get
            {
                return _item as Api.ConvolutionItem;
            }
        }
        public Api.BS2BItem BS2B
        {
            get
            {
                return _item as Api.BS2BItem;
            }
        }
        public Api.RadianceItem Radiance
        {
            get
            {
                return _item as Api.RadianceItem;
            }
        }
        public Api.AudezePresetsItem AudezePresets
        {
            get
            {
                return _item as Api.AudezePresetsItem;
            }
        }
        public Api.AudezeSpatializerItem AudezeSpatializer
        {
            get
            {
                return _item as Api.AudezeSpatializerItem;
            }
        }
        public Api.HeadroomAdjustmentItem HeadroomAdjustment
        {
            get
            {
                return _item as Api.HeadroomAdjustmentItem;
            }
        }
        public Api.ParametricEqualizerItem ParametricEqualizer
        {
            get
            {
                return _item as Api.ParametricEqualizerItem;
            }
        }
        public Api.SonarworksSRItem SonarworksSR
        {
            get
            {
                return _item as Api.SonarworksSRItem;
            }
        }
        public Api.HeadphoneEqItem OpenHeadphoneDatabase
        {
            get { return _item as Api.HeadphoneEqItem; }
        }
        /// <summary>
        /// Static key shared by all instances; the add and remove accessors and OnChanged pass it
        /// to the base handler methods.
        /// </summary>
        static readonly Event<Action<Api.DspConfigItem>> ChangedEvent = new Event<Action<Api.DspConfigItem>>();
    }
}
