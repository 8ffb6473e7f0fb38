/*
 * Bridges a UPnP renderer device to the broker's endpoint interface, mainly by keeping a local
 * copy of the device's volume, mute and fixed-output state and pushing volume and mute commands
 * out to it. State comes in from device client callbacks, both polled replies and LastChange and
 * ZoneGroupState events, and each change is reported through Changed posted to the thread captured
 * at construction. Outgoing volume sets and incoming volume reports share one sequence counter and
 * a 50 ms one-shot timer, so only the newest of several quick changes takes effect. Zone events
 * keep the recorded group coordinator and the follower list current and raise Unlink when the
 * device leaves its group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.UPnP;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Transport
{
    public abstract class UPNPEndpointIntegrationBase : EndpointIntegration, IDisposable, EndpointIntegrationDoubleVolume
    {
        private readonly Module _module;
        private readonly UPNPDevice _device;
        private readonly UPNPQuirks _quirks;

        // our notion of Volume begins at 0
        private double _volume;
        /// <summary>
        /// Sequence number shared by every delayed volume action, whether an outgoing set or an
        /// incoming report; each action takes the next value, and its timer acts only if no newer
        /// action has taken one in the meantime.
        /// </summary>
        private int _volume_seq;

        /// <summary>
        /// Local mute state; it changes on SetMute and on event, poll and Galvelin volume reports,
        /// and Changed is raised only where the callers compare old and new values.
        /// </summary>
        private bool _ismuted;

        // latest OutputFixed status from device (if exposed)
        private bool _isfixedvolume;

        private Logger _logger;

        // true if we know the device has another pending association request or reassignment
        private bool _stream_pending;

        // converted list of UDNs of Followers as strings for easy comparison
        public List<string> Followers;

        /// <summary>
        /// Context captured on the constructing thread; OnChanged and OnUnlink post to it so that
        /// subscribers run there, whatever thread the device callbacks come in on.
        /// </summary>
        private readonly CallingThread _cx;

        /// <summary>
        /// Hooks the device client's status events and polls the way Dispose unhooks them, asks the
        /// device for its event subscriptions and reads the current volume state.
        /// </summary>
        protected UPNPEndpointIntegrationBase(State state, Module module, UPNPDevice device, UPNPQuirks quirks)
        {
            _module = module;
            _device = device;
            _quirks = quirks;
            _cx = CallingThread.Current;
            // UPnPFlavorTag is read here, during the base constructor, so an override has to
            // return its value without relying on anything set in the derived constructor.
            _logger = new Logger("upnp/" + UPnPFlavorTag);

            _device.Client.VolumeUpdate += ev_volume;
            _device.Client.MuteUpdate += ev_mute;
            _device.Client.RenderStatus += ev_render_status;
            _device.Client.ZoneStatus += ev_zoneupdate;
            // Subscriptions and timers start only after all four handlers are attached, so the
            // first event or poll reply already has a handler.
            _device.Client.Subscribe();
            _device.Client.StartTimers();
            // Not awaited; the fixed-volume check finishes later, and Changed is raised then if
            // its result differs from the initial false.
            _ = _updatevolumeinfo();
        }

        // set by the controller after successful stream creation to the coordinator with which we are starting the stream
        public void SetStreamPending()
        {
            // While this flag is set, a coordinator mismatch found in a zone update is recorded
            // without raising Unlink; CheckZoneCoordinator clears it again.
            _stream_pending = true;
        }

        // called when we get an unsolicited update from the controller
        public void CheckZoneCoordinator(string zalsabex_coordinator_id)
        {
            _logger.WriteTrace("check zone coordinator, device coordinator: {0}, zalsabex coordinator: {1}", _device.ZoneCoordinator, zalsabex_coordinator_id);
            // On a mismatch both Unlink and Changed are posted; the pending flag is cleared in
            // either case, so the next zone update goes back to unlinking on its own.
            if (_device.ZoneCoordinator != zalsabex_coordinator_id)
            {
                OnUnlink();
                OnChanged();
            }
            _stream_pending = false;
        }

        /// <summary>
        /// Reads whether the device output is fixed and raises Changed only when that answer
        /// differs from the stored one; it always returns true.
        /// </summary>
        private async Task<bool> _updatevolumeinfo()
        {
            var previsfixed = _isfixedvolume;

            // Galvelin is never treated as fixed volume, and its output-fixed state is not queried.
            if (_quirks == UPNPQuirks.Galvelin)
            {
                _isfixedvolume = false;
            }
            else
            {
                // check if volume is fixed
                // Note: This command returns INVALID_ACTION on Hegel as of December 10 2021.
                var res = await _device.Client.GetOutputFixedAsync();
                // A failed call counts as not fixed, and so does an OutputFixed value of "0"; any
                // other returned value counts as fixed.
                if (!res.Failed && res["OutputFixed"] != "0")
                    _isfixedvolume = true;
                else
                    _isfixedvolume = false;
            }

            if (previsfixed != _isfixedvolume)
            {
                OnChanged();
            }

            return true;
        }

        /// <summary>
        /// Used only as the suffix of the logger name, which becomes "upnp/" followed by this tag.
        /// </summary>
        protected abstract string UPnPFlavorTag { get; }

        // begin INTERFACE EndpointIntegration

        internal UPNPDevice Device { get { return _device; } }

        public virtual string AutoName
        {
            get { return null; }
        }

        // here we know the manufacturer and model
        public virtual string DescriptiveName
        {
            get { return "UPNP: " + _device.InternalModel; }
        }

        public virtual Guid? PrivateToMachineId
        {
            get { return null; }
        }

        public virtual AudioDeviceBranding BridgeBranding
        {
            get { return null; }
        }

        public virtual AudioDeviceBranding Branding
        {
            get { return null; }
        }

        public virtual void Standby() { }

        public virtual void ToggleStandby() { }

        /// <summary>
        /// Always indeterminate, because this class has no source selection to report on.
        /// </summary>
        public SourceControlStatus SourceStatus
        {
            get { return SourceControlStatus.Indeterminate; }
        }

        public virtual bool SupportsStandby
        {
            get { return false; }
        }

        public virtual bool IsStandby
        {
            get { return false; }
        }

        // UPNP devices have no concept of sources, so this is a no-op
        public virtual void SelectSource(ResultCallback cb_result)
        {
            // Reports success at once without contacting the device.
            cb_result((Result)Status.Success);
        }

        public virtual bool SupportsSourceSelection
        {
            get { return false; }
        }

        public virtual VolumeControlType VolumeControlType
        {
            get
            {
                // Either the device's own volume disable or a fixed output reported by the device
                // removes volume control, and this is re-evaluated on every read.
                if (_device.DisableVolume || _isfixedvolume)
                {
                    return VolumeControlType.None;
                }
                else
                {
                    return VolumeControlType.Other;
                }
            }
        }

        public bool IsMuted
        {
            get { return _ismuted; }
        }

        /// <summary>
        /// The volume range is 0 to 100 in steps of 1, and the Galvelin offset of 128 is added and
        /// removed only at the device boundary.
        /// </summary>
        public double MinVolumeDouble
        {
            get { return 0; }
        }
        public double MaxVolumeDouble
        {
            get { return 100; }
        }
        public double VolumeDouble
        {
            get { return _volume; }
        }
        public double VolumeStepDouble
        {
            get { return 1; }
        }
        public void SetVolumeDouble(double volume)
        {
            _logger.WriteDebug("set volume: " + volume);
            // Out-of-range requests are clamped, so 150 becomes 100 and -5 becomes 0.
            if (volume < 0) volume = 0;
            if (volume > 100) volume = 100;
            // The local value and Changed are updated at once; the device command follows only
            // after the 50 ms delay, so the UI shows the new level before the device has it.
            _update_volume(volume);
            _SetDeviceVolume(volume);
            OnChanged();
        }
        public void IncrementVolumeDouble(double inc)
        {
            // Adds to the local value, which may still lag the device, and relies on the clamp in
            // SetVolumeDouble; from 98 an increment of 5 gives 100.
            SetVolumeDouble(_volume + inc);
        }

        public void SetMute(bool mute)
        {
            // The command is not awaited, so the local mute state and Changed are updated whatever
            // the device then answers.
            _device.Client.SetMuteAsync(mute);
            _ismuted = mute;
            OnChanged();
        }

        public void ToggleMute()
        {
            SetMute(! _ismuted);
        }

        // Set the device volume, sending command contingent on a short delay, to
        // wait for user input to settle.
        private void _SetDeviceVolume(double volume)
        {
            // Taking a new sequence value here also outdates any report timer still pending, so a
            // device report that arrives within the delay cancels this send and the reverse.
            var seq = ++_volume_seq;
            // Runs on the timer of the thread that is current at call time, not on the captured
            // _cx.
            CallingThread.Current.AddOneShotTimer(50, () =>
            {
                if (seq != _volume_seq)
                {
                    // another change is pending, bail out
                    return;
                }

                // On the device side the Galvelin quirk adds 128 to the requested level, so a request
                // for 40 is sent as 168.
                if (_quirks == UPNPQuirks.Galvelin)
                {
                    // The offset is added to the local copy that the closure captured, so the
                    // stored _volume stays in the 0 to 100 range.
                    volume += 128;

                    _logger.WriteDebug("recalibrate volume for GALVELIN by adding 128 to the set value.");

                    // Sending any Galvelin level other than 768 clears a local mute: the device is
                    // unmuted first and the change is published, so the stored mute state follows
                    // what was sent.
                    if (_ismuted && volume != 768)
                    {
                        _device.Client.SetMuteAsync(false);
                        _ismuted = false;
                        OnChanged();
                    }
                }

                _logger.WriteDebug("new volume: " + volume);
                // The cast to ushort drops any fraction, so a Galvelin request of 40.7 goes out as
                // 168.
                _device.Client.SetVolumeAsync((ushort)volume);
            }, null);
        }

        public int MinVolume
        {
            get { return (int)MinVolumeDouble; }
        }
        public int MaxVolume
        {
            get { return (int)MaxVolumeDouble; }
        }
        /// <summary>
        /// Truncates the double level, so 40.7 reads as 40.
        /// </summary>
        public int Volume
        {
            get { return (int)VolumeDouble; }
        }

        public void SetVolume(int volume)
        {
            SetVolumeDouble(volume);
        }

        public void IncrementVolume(int inc)
        {
            IncrementVolumeDouble(inc);
        }

        /// <summary>
        /// Raises TransportControl directly on the calling thread, unlike OnChanged and OnUnlink,
        /// which post theirs.
        /// </summary>
        private void OnTransportControl(string control)
        {
            if (TransportControl != null)
                TransportControl(this, control);
        }

        private void OnTransportSeek(int seconds, SeekMode mode)
        {
            if (TransportSeek != null)
                TransportSeek(this, seconds, mode);
        }

        public event EndpointIntegration_TransportSeekDelegate TransportSeek;
        public event EndpointIntegration_TransportControlDelegate TransportControl;

        // zalsabex buffer telling us about something changing
        public void UpdateStatus(ZoneStatus status)
        {
        }

        // UPNPZone buffer telling us about something changing
        internal void OnChanged()
        {
            // Subscribers are read when the posted delegate runs, not when it is posted, so a
            // handler removed in the meantime is not called.
            _cx.Post(delegate()
            {
                if (Changed != null) Changed(this);
            }, null, null);
        }

        // UPNPZone buffer telling us about us about needing to unlink
        public void OnUnlink()
        {
            _cx.Post(delegate()
            {
                if (Unlink != null) Unlink(this);
            }, null, null);
        }

        public event EndpointIntegration_ChangedDelegate Changed;
        public event EndpointIntegration_UnlinkDelegate Unlink;

        /// <summary>
        /// Detaches the same four handlers the constructor attached and stops the client timers;
        /// the device itself and the logger are left as they are.
        /// </summary>
        public void Dispose()
        {
            _logger.WriteTrace("disposing, id: {0}", _device.DeviceId);

            _device.Client.VolumeUpdate -= ev_volume;
            _device.Client.MuteUpdate -= ev_mute;
            _device.Client.RenderStatus -= ev_render_status;
            _device.Client.ZoneStatus -= ev_zoneupdate;
            _device.Client.StopTimers();
        }

        /// <summary>
        /// Single place where _volume changes after construction, and it raises Changed only for a
        /// value different from the stored one.
        /// </summary>
        private void _update_volume(double volume)
        {
            if (volume != _volume)
            {
                _volume = volume;
                OnChanged();
            }
        }

        /// <summary>
        /// Handles rendering-control event data: each LastChange entry is read as XML for Master
        /// volume, Master mute and the output-fixed flag, and every other key is only logged.
        /// </summary>
        private void ev_render_status(List<KeyValuePair<string, string>> keyvals)
        {
            try
            {
                foreach (var ent in keyvals)
                {
                    _logger.WriteDebug("ev_render_status, key: {0}, val: {1}", ent.Key, ent.Value);
                    if (ent.Key == "LastChange")
                    {
                        XmlDocument xd = new XmlDocument();
                        // Parse errors end the whole handler in the catch below, so later entries
                        // in the same list are not processed.
                        xd.Load(new StringReader(ent.Value));
                        // Taken before any of this event's changes; the Mute comparison below
                        // therefore covers changes made by the Mute elements of this event.
                        var prevmute = _ismuted;
                        var vols = xd.GetElementsByTagName("Volume");
                        if (0 != vols.Count)
                        {
                            foreach (XmlNode vol in vols)
                            {
                                string channel;
                                // Elements without a channel or with another channel are skipped,
                                // so only Master affects the volume.
                                if (!UPNPZonePlayerBase.TryReadAttribute(vol, "channel", out channel))
                                {
                                    _logger.WriteWarning("ev_render_status, Volume without a channel ignored");
                                }
                                else if (channel == "Master")
                                {
                                    string sval;
                                    if (!UPNPZonePlayerBase.TryReadAttribute(vol, "val", out sval))
                                    {
                                        _logger.WriteWarning("ev_render_status, Volume without a val ignored");
                                    }
                                    else
                                    {
                                        double new_volume;
                                        if (!UPNPZonePlayerBase.TryParseVolume(sval, out new_volume))
                                        {
                                            _logger.WriteWarning("ev_render_status, unparseable Volume ignored: {0}", sval);
                                        }
                                        else
                                        {
                                            _logger.WriteDebug("new volume: " + new_volume);
                                            // volume notifications come in very quickly and need to be smoothed out
                                            var seq = ++_volume_seq;
                                            _cx.AddOneShotTimer(50, () =>
                                            {
                                                // A cleared client makes the delayed report a no-op,
                                                // as the volume must not change for a device that is
                                                // gone.
                                                if (_device.Client == null)
                                                {
                                                    return;
                                                }
                                                if (seq != _volume_seq)
                                                {
                                                    // another change is pending, bail out
                                                    return;
                                                }

                                                if (_quirks == UPNPQuirks.Galvelin)
                                                {
                                                    // A Galvelin report above 100 carries the 128 offset and
                                                    // means the device is muted. For example, a report
                                                    // of 168 becomes volume 40 with mute set. Mute is
                                                    // assigned directly here, and no change is raised
                                                    // for it unless the later volume update raises one.
                                                    if (new_volume > 100)
                                                    {
                                                        new_volume -= 128;

                                                        _ismuted = true;
                                                    }
                                                }

                                                // update volume
                                                _update_volume(new_volume);
                                            }, null);
                                        }
                                    }
                                }
                            }
                        }
                        var mutes = xd.GetElementsByTagName("Mute");
                        if (0 != mutes.Count)
                        {
                            foreach (XmlNode vol in mutes)
                            {
                                string channel;
                                if (!UPNPZonePlayerBase.TryReadAttribute(vol, "channel", out channel))
                                {
                                    _logger.WriteWarning("ev_render_status, Mute without a channel ignored");
                                }
                                else if (channel == "Master")
                                {
                                    string sval;
                                    if (!UPNPZonePlayerBase.TryReadAttribute(vol, "val", out sval))
                                    {
                                        _logger.WriteWarning("ev_render_status, Mute without a val ignored");
                                    }
                                    else
                                    {
                                        // Any value other than "0" means muted; with several
                                        // Master Mute elements the last one decides.
                                        _ismuted = (sval != "0");
                                    }
                                }
                            }
                        }
                        // Changed is raised once for all mute changes in this event, not once per
                        // element.
                        if (prevmute != _ismuted)
                        {
                            OnChanged();
                        }
                        // OutputFixed follows the same rules as Mute: only "val" is read, the last
                        // element wins, and Changed is raised only if the overall result changed.
                        var outputFixedNodeList = xd.GetElementsByTagName("OutputFixed");
                        if (0 != outputFixedNodeList.Count)
                        {
                            var prevfixed = _isfixedvolume;

                            foreach (XmlNode outputFixed in outputFixedNodeList)
                            {
                                string sval;
                                if (!UPNPZonePlayerBase.TryReadAttribute(outputFixed, "val", out sval))
                                {
                                    _logger.WriteWarning("ev_render_status, OutputFixed without a val ignored");
                                }
                                else
                                {
                                    _isfixedvolume = (sval != "0");
                                }
                            }

                            if (prevfixed != _isfixedvolume)
                            {
                                OnChanged();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the parsing above is logged here rather than passed back to the
                // device client.
                UPNPZonePlayerBase.LogDeviceHandlerException(_logger, e, "ev_render_status");
            }
        }

        private void ev_zoneupdate(List<KeyValuePair<string, string>> keyvals)
        {
            try
            {
                // Zone groups are handled only for devices without quirks; any quirk makes the
                // handler ignore every zone update.
                if (_quirks != UPNPQuirks.None)
                {
                    return;
                }
                foreach (var ent in keyvals)
                {
                    if (ent.Key == "ZoneGroupState")
                    {
                        var val = ent.Value;
                        _logger.WriteTrace("zone update: {0}", val);
                        var xd = new XmlDocument();
                        // Loaded in full before Followers is replaced, so malformed XML leaves the
                        // previous follower list in place.
                        xd.LoadXml(val);
                        // Each member is judged by the Coordinator attribute on its parent node,
                        // so members are taken to sit directly under their group element.
                        var xl = xd.SelectNodes("//ZoneGroupMember");
                        // A new list is created for each ZoneGroupState entry, so followers gone
                        // from the latest state disappear from it.
                        Followers = new List<string>();
                        foreach (System.Xml.XmlNode xe in xl)
                        {
                            string coordinatorId;
                            if (!UPNPZonePlayerBase.TryReadAttribute(xe.ParentNode, "Coordinator", out coordinatorId))
                            {
                                _logger.WriteWarning("zone update, member without a group Coordinator ignored");
                            }
                            else
                            {
                                string sId;
                                if (!UPNPZonePlayerBase.TryReadAttribute(xe, "UUID", out sId))
                                {
                                    _logger.WriteWarning("zone update, member without a UUID ignored");
                                }
                                else
                                {
                                    // Members carry a bare UUID while DeviceId has the "uuid:"
                                    // form, so the prefix is added before comparing; UUID "ABC"
                                    // becomes "uuid:ABC".
                                    var sudn = "uuid:" + sId;
                                    if (_device.DeviceId == sudn)
                                    {
                                        _logger.WriteWarning("unlink check, dev id: {0}, devname: {1}, zone coordinator: {2}, coordinatorid: {3}",
                                            _device.DeviceId, sudn, _device.ZoneCoordinator, coordinatorId
                                        );
                                        // A null recorded coordinator means no group has been seen
                                        // yet, so the first update only records one and never
                                        // unlinks.
                                        if (_device.ZoneCoordinator != null &&
                                            _device.ZoneCoordinator != coordinatorId)
                                        {
                                            _logger.WriteTrace("unlink me, dev id: {0}, coordinator: {1}", _device.DeviceId, coordinatorId);
                                            if (!_stream_pending)
                                            {
                                                OnUnlink();
                                                OnChanged();
                                            }
                                        }
                                        // The new coordinator is stored even when Unlink is held
                                        // back by a pending stream.
                                        _device.ZoneCoordinator = coordinatorId;
                                    }

                                    // add any followers, regardless of the current stream configuration
                                    else if (_device.DeviceId.EndsWith(coordinatorId, StringComparison.Ordinal))
                                    {
                                        string sinv;
                                        // A member missing the Invisible attribute is added; one
                                        // marked Invisible="1" is left out.
                                        if (!UPNPZonePlayerBase.TryReadAttribute(xe, "Invisible", out sinv) || sinv != "1")
                                            Followers.Add(sudn);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UPNPZonePlayerBase.LogDeviceHandlerException(_logger, ex, "ev_zoneupdate");
            }
        }

        /// <summary>
        /// Handles a polled volume reply; it returns true for a failed call, a missing or
        /// unparseable value, or an exception, and false once a reading has been taken in.
        /// </summary>
        private bool ev_volume(UPNPClient cl, ActionResult volinfo)
        {
            try
            {
                _logger.WriteDebug("volume timer, old volume: {0}, failed: {1}", _volume, volinfo.Failed);

                // A failed reply leaves the local volume unchanged.
                if (volinfo.Failed)
                {
                    return true;
                }
                string sval;
                if (!volinfo.TryGetValue("CurrentVolume", out sval))
                {
                    _logger.WriteWarning("volume timer, device reported no CurrentVolume, ignoring");
                    return true;
                }

                _logger.WriteDebug("new volume: {0}", sval);

                double volume;
                if (!UPNPZonePlayerBase.TryParseVolume(sval, out volume))
                {
                    _logger.WriteWarning("volume timer, unparseable CurrentVolume ignored: {0}", sval);
                    return true;
                }
                else if (volume != _volume)
                {
                    _logger.WriteDebug("volume timer, vol changed: {0}", volume);

                    // volume notifications come in very quickly and need to be smoothed out
                    var seq = ++_volume_seq;
                    // Only readings that differ from the stored volume start a timer, so an
                    // unchanged poll does not cancel a pending volume set.
                    _cx.AddOneShotTimer(50, () =>
                    {
                        if (_device.Client == null)
                        {
                            return;
                        }
                        if (seq != _volume_seq)
                        {
                            // another change is pending, bail out
                            return;
                        }

                        // UPnP quirk
                        if (_quirks == UPNPQuirks.Galvelin)
                        {
                            // A Galvelin report above 100 is taken as offset by 128 and muted, so a
                            // report of 168 becomes 40 and muted. A report of 100 or less clears
                            // mute. This way the poll keeps mute in step for Galvelin, while the event
                            // path only ever sets it.
                            if (volume > 100)
                            {
                                volume -= 128;
                                _update_mute(true);
                            }
                            else
                            {
                                _update_mute(false);
                            }
                        }

                        // update volume
                        _update_volume(volume);
                    }, null);
                }

                // Also returned when the reading matched the stored volume and nothing was
                // scheduled.
                return false;
            }
            catch (Exception e)
            {
                UPNPZonePlayerBase.LogDeviceHandlerException(_logger, e, "ev_volume");
                return true;
            }
        }

        /// <summary>
        /// Handles a polled mute reply; like ev_volume it returns true when the reply is unusable
        /// or handling throws, and false after a value has been applied.
        /// </summary>
        private bool ev_mute(UPNPClient cl, ActionResult muteinfo)
        {
            try
            {
                _logger.WriteDebug("mute timer, old mute: {0}, failed: {1}", _ismuted, muteinfo.Failed);

                if (muteinfo.Failed)
                {
                    return true;
                }

                string sval;
                if (!muteinfo.TryGetValue("CurrentMute", out sval))
                {
                    _logger.WriteWarning("mute timer, device reported no CurrentMute, ignoring");
                    return true;
                }

                _logger.WriteDebug("mute timer, mute: {0}", sval);
                // "0" means unmuted and any other value means muted; Changed is raised only if the
                // state flips.
                _update_mute(sval != "0");
                return false;
            }
            catch (Exception e)
            {
                UPNPZonePlayerBase.LogDeviceHandlerException(_logger, e, "ev_mute");
                return true;
            }
        }

        /// <summary>
        /// Assigns the mute state and raises Changed only for a real change, so repeated identical
        /// poll replies stay silent.
        /// </summary>
        private void _update_mute(bool new_value)
        {
            var prevmute = _ismuted;

            _ismuted = new_value;

            if (_ismuted != prevmute)
            {
                OnChanged();
            }
        }
    }
}
