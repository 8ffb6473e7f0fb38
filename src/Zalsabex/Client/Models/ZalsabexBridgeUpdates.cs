/*
 * Tracks one bridge's software-update state and sends update commands to it. The constructor
 * subscribes with "updates_subscribe", and each pushed message that carries an "updates" object
 * goes through Update, which rewrites the six state properties and raises Changed.
 * CheckForUpdates, DownloadAndInstall, DownloadAndInstallAndRelaunch, Relaunch and SetUpdateMode
 * each build a small request dictionary and send it. None of these five changes local state; new
 * values appear only when the bridge later pushes them. Every send is wrapped so that an exception
 * is logged as a warning rather than thrown.
 */
using Eldelin;
using Zalsabex;
using Base;

using System;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Update state for one bridge, refreshed by pushes from the updates subscription.
    /// </summary>
    public class ZalsabexBridgeUpdates
    {
        private readonly ZalsabexBridge _bridge;

        /// <summary>
        /// Subscribing here means the object starts listening as soon as it is built; until the
        /// first push arrives, IsSupported is false and the other properties hold their defaults.
        /// </summary>
        public ZalsabexBridgeUpdates(ZalsabexBridge bridge)
        {
            _bridge = bridge;
            var d = new JDictionary();
            d["request"] = "updates_subscribe";

            try
            {
                // The callback may run many times, once per pushed message; messages without an
                // updates object still refresh the neighbourhood.
                _bridge.Client.SendRequest(d, (m, isf) =>
                                        {
                                            // The "as" cast means an "updates" value that is not a
                                            // dictionary is skipped the same way as a missing one.
                                            var updates = m.GetOptObject("updates") as JDictionary;
                                            if (updates != null)
                                            {
                                                this.Update(updates);
                                            }

                                            _bridge.UpdatePushNeighborhood();
                                        }, false);
            }
            catch (Exception ex)
            {
                // Send failures are only logged, so the object exists with default, unsupported
                // state.
                Debug.WriteWarning("[client/roonbridges] failed to send request to roonbridge: " + ex.Message);
            }
        }

        /// <summary>
        /// These properties have private setters and are written only by Update, so they always
        /// reflect the last pushed message.
        /// </summary>
        public bool IsSupported { get; private set; }
        public ZalsabexBridgeVersion CurrentVersion { get; private set; }
        public ZalsabexBridgeVersion AvailableVersion { get; private set; }
        /// <summary>
        /// Nullable so that "no progress reported" can be told apart from zero.
        /// </summary>
        public int? Progress { get; private set; }
        public string Status { get; private set; }
        public string UpdateMode { get; private set; }

        /// <summary>
        /// Fire-and-forget; results arrive later through the subscription, not this call.
        /// </summary>
        public void CheckForUpdates()
        {
            // Without a client the request is silently dropped.
            if (_bridge.Client == null)
            {
                return;
            }

            var d = new JDictionary();
            d["request"] = "updates_check_for_updates";

            try
            {
                _bridge.Client.SendRequest(d, null, false);
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("[client/roonbridges] failed to send request to roonbridge: " + ex.Message);
            }
        }
        /// <summary>
        /// Sent with no reply handler, so the caller learns of download progress and status only
        /// through Changed.
        /// </summary>
        public void DownloadAndInstall()
        {
            if (_bridge.Client == null)
            {
                return;
            }

            var d = new JDictionary();
            d["request"] = "updates_download_and_install";

            try
            {
                _bridge.Client.SendRequest(d, null, false);
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("[client/roonbridges] failed to send request to roonbridge: " + ex.Message);
            }
        }

        /// <summary>
        /// Differs from DownloadAndInstall only in the request name; any relaunch is carried out by
        /// the bridge itself.
        /// </summary>
        public void DownloadAndInstallAndRelaunch()
        {
            if (_bridge.Client == null)
            {
                return;
            }

            var d = new JDictionary();
            d["request"] = "updates_download_and_install_and_relaunch";

            try
            {
                _bridge.Client.SendRequest(d, null, false);
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("[client/roonbridges] failed to send request to roonbridge: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the plain "relaunch" request, without the "updates_" prefix that the other update
        /// commands carry.
        /// </summary>
        public void Relaunch()
        {
            if (_bridge.Client == null)
            {
                return;
            }

            var d = new JDictionary();
            d["request"] = "relaunch";

            try
            {
                _bridge.Client.SendRequest(d, null, false);
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("[client/roonbridges] failed to send request to roonbridge: " + ex.Message);
            }
        }

        /// <summary>
        /// If there is no client or sending fails, cb is never called.
        /// </summary>
        public void SetUpdateMode(string update_mode, Action cb)
        {
            if (_bridge.Client == null)
            {
                return;
            }

            var d = new JDictionary();
            d["request"] = "set_update_mode";
            d["mode"] = update_mode;

            try
            {
                // The reply's message and flag are ignored, so cb runs for any reply and receives
                // no indication of success.
                _bridge.Client.SendRequest(d, (m, isf) => cb(), false);
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("[client/roonbridges] failed to send request to roonbridge: " + ex.Message);
            }

        }

        /// <summary>
        /// Called from the subscription callback. In a supported message, a field the bridge leaves
        /// out is overwritten with whatever the optional getter returns, not kept from earlier; for
        /// example, a push with only is_supported=true and progress=40 sets Progress to 40 and
        /// replaces the remaining four fields.
        /// </summary>
        internal void Update(JDictionary data)
        {
            // A missing flag counts as unsupported.
            this.IsSupported = data.GetOptBool("is_supported") ?? false;
            if (this.IsSupported)
            {
                this.CurrentVersion = data.GetOptObject("current_version").ToZalsabexBridgeVersion();
                this.AvailableVersion = data.GetOptObject("available_version").ToZalsabexBridgeVersion();
                this.Progress = data.GetOptInt("progress");
                this.Status = data.GetOptString("status");
                this.UpdateMode = data.GetOptString("update_mode");
            }
            else
            {
                // When unsupported, all fields are cleared so no stale version or progress is
                // shown.
                this.CurrentVersion = null;
                this.AvailableVersion = null;
                this.Progress = null;
                this.Status = null;
                this.UpdateMode = null;
            }

            // Changed is raised on every update, even when no value differs.
            this.OnChanged();
        }

        private void OnChanged()
        {
            if (this.Changed != null)
            {
                this.Changed(this);
            }
        }

        /// <summary>
        /// Handlers receive this instance and read the updated properties from it.
        /// </summary>
        public event Action<ZalsabexBridgeUpdates> Changed;
    }
}
