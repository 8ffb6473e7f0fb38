/*
 * Base for DSP configuration item implementations, holding the owning DspConfig and the item's
 * JSON dictionary. The enabled flag starts from the dictionary's "enabled" entry, falling back to
 * default_enabled. SetEnabled writes the flag back to that same entry and then asks the config to
 * update. Build passes the stream through unchanged while the item is disabled and otherwise hands
 * it to the subclass's BuildImp. Each Update ends by raising Changed.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Audio;
using Zalsabex.Concurrency;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport
{
    abstract public class DspConfigItemImpBase<T> : SharedObject<T, TransportThread>, DspConfigItemImpBase where T : DspConfigItemImpBase<T>
    {
        protected readonly DspConfig _config;
        /// <summary>
        /// SetEnabled writes into this dictionary, which Data exposes.
        /// </summary>
        protected readonly JDictionary kdc;
        #region Constructor and Configuration

        public DspConfigItemImpBase(DspConfig config, JDictionary data, bool default_enabled = true)
        {
            _config = config;
            kdc = data;

            // When GetOptBool gives null, default_enabled applies; for example, data without an
            // "enabled" value and default_enabled false starts disabled.
            IsEnabled = kdc.GetOptBool("enabled") ?? default_enabled;
            SupportsSetEnabled = true;
            SupportsRemove = true;
        }
        public JDictionary Data
        {
            get { return kdc; }
        }

        public bool IsEnabled { get; protected set; }
        public bool SupportsRemove { get; protected set; }
        public bool SupportsSetEnabled { get; protected set; }

        public virtual void NotifyNetworkReachabilityChanged()
        {
        }

        public void SetEnabled(bool enabled)
        {
            if (!SupportsSetEnabled)
            {
                throw new InvalidOperationException();
            }
            // Repeating the current value returns before the dictionary or config is touched.
            if (enabled == IsEnabled)
            {
                return;
            }
            IsEnabled = enabled;
            kdc["enabled"] = enabled;
            // apply is passed as true so the config updates even when disabling; the default would
            // fall back to IsEnabled, which is already false at that point.
            Update(true, false);
        }

        internal virtual void Update(bool? apply = null, bool force_apply = false)
        {
            // The first argument is always false here, and apply falls back to IsEnabled when
            // null.
            _config.Update(false, apply ?? IsEnabled, force_apply);
            OnChanged();
        }

        #endregion

        #region Functionality Exposed

        public abstract bool RequiresFloatStream { get; }
        public abstract bool HasMQACompatibleDSP { get; }
        public abstract bool HasMQAIncompatibleDSP { get; }

        #endregion

        #region Building Audio Stream

        abstract protected AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path);

        public AudioStream Build(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            // A disabled item passes the stream through: the input is returned and signal_path is
            // left untouched.
            if (!IsEnabled)
            {
                return stream;
            }
            return BuildImp(env, stream, signal_path);
        }

        #endregion

        #region block defines how it trigger a computation of its parameters

        public virtual void Compute()
        {
        }

        #endregion

        #region DspEnabled Changed event

        protected virtual void OnChanged()
        {
            Changed?.Invoke(this);
        }
        public event Action<DspConfigItemImpBase> Changed;
        #endregion
    }
}
