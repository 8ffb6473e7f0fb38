/*
 * Galvelin-flavoured UPnP zone player and endpoint integration, where standby and source selection
 * work only when the device's InternalModel is "LSX". The integration remembers the thread it was
 * built on and posts device callbacks back to it, so _is_standby and OnChanged only change there.
 * For an LSX, the constructor starts a background poll that mirrors the device's standby state
 * every 30 seconds. SelectSource wakes the device, then polls every 400 ms until it reports awake
 * or 60 seconds pass.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Audio;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
    public sealed class GalvelinZonePlayer : UPNPZonePlayerBase
    {
        public GalvelinZonePlayer(State state, IEnumerable<Endpoint> endpoints, IEnumerable<GalvelinEndpointIntegration> endpoint_integrations)
            : base(UPNPQuirks.Galvelin, state, endpoints, endpoint_integrations)
        {
        }
        protected override OutputSignalPathElementType OutputSignalPathElementType
        {
            get
            {
                return OutputSignalPathElementType.Galvelin;
            }
        }
        /// <summary>
        /// The "galvelin" tag matches the one returned by the endpoint integration below.
        /// </summary>
        protected override string UPnPFlavorTag
        {
            get
            {
                return "galvelin";
            }
        }
    }

    public sealed class GalvelinEndpointIntegration : UPNPEndpointIntegrationBase
    {
        private readonly GalvelinDevice _device;
        /// <summary>
        /// Owner thread; results from the device callbacks are posted here before _is_standby is
        /// touched.
        /// </summary>
        private CallingThread _cx;
        private bool _is_standby = false;
        /// <summary>
        /// Background poll period in milliseconds, so 30000 is 30 seconds.
        /// </summary>
        private int _standby_interval = 30000;

        public GalvelinEndpointIntegration(State state, Module module, GalvelinDevice device)
            : base(state, module, device, UPNPQuirks.Galvelin)
        {
            _device = device;
            _cx = CallingThread.Current;

            // The first result goes to on_standby_poll, which schedules every later poll itself.
            if(_device.InternalModel == "LSX")
            {
                _device.RequestIsStandby(res => _cx.Post(() => on_standby_poll(res)));
            }
        }

        protected override string UPnPFlavorTag
        {
            get
            {
                return "galvelin";
            }
        }

        public override AudioDeviceBranding Branding
        {
            get
            {
                return AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Galvelin, "Galvelin", _device.InternalModel, DescriptiveName, null);
            }
        }

        /// <summary>
        /// Null here, unlike Welratra, which offers its zone name.
        /// </summary>
        public override string AutoName
        {
            get
            {
                return null;
            }
        }

        public override string DescriptiveName
        {
            get
            {
                return "Galvelin " + _device.InternalModel;
            }
        }

        public override void Standby()
        {
            if(_device.InternalModel != "LSX")
            {
                return;
            }

            // _is_standby is set only after the device confirms. A failure changes nothing and
            // reports nothing.
            _device.RequestSetStandby(true, (res) =>
            {
                if(res.IsSuccess)
                {
                    _cx.Post(() =>
                    {
                        _is_standby = true;
                        OnChanged();
                    });
                }
            });
        }

        public override void ToggleStandby()
        {
            if(_device.InternalModel != "LSX")
            {
                return;
            }

            // Waking goes through SelectSource with an empty callback, so a failure or timeout is
            // dropped. _is_standby is corrected by the later polls.
            if(_is_standby)
            {
                SelectSource(x => { });
            }
            else
            {
                Standby();
            }
        }

        public override bool SupportsStandby
        {
            get
            {
                // This shares its LSX test with the early returns in Standby, ToggleStandby and
                // SelectSource.
                return _device.InternalModel == "LSX";
            }
        }

        public override bool IsStandby
        {
            get
            {
                return _is_standby;
            }
        }

        public override void SelectSource(ResultCallback cb_result)
        {
            // A non-LSX device has no standby, so success is reported without contacting it.
            if (_device.InternalModel != "LSX")
            {
                cb_result(Status.Success);
                return;
            }

            // cx is the caller's thread, which receives cb_result, while _cx receives the state
            // changes.
            var cx = CallingThread.Current;

            _device.RequestSetStandby(false, (set_res) =>
            {
                if(set_res.IsFailure)
                {
                    cx.Post(() => cb_result(set_res));
                    return;
                }

                // The 60-second deadline starts once the device accepts the wake request, not when
                // SelectSource was called.
                var timeout_time = DateTime.Now.AddSeconds(60);
                _device.RequestIsStandby((standby_res) =>
                {
                    Action on_success = () => cb_result(Status.Success);
                    Action on_failure = () => cb_result(Status.NetworkTimeout);

                    // This local function hides the member of the same name, so these polls end
                    // with the wake and never join the 30-second loop.
                    void on_standby_poll(Result<bool> standby_res)
                    {
                        if (standby_res.IsFailure)
                        {
                            cx.Post(() => cb_result(standby_res));
                            return;
                        }

                        // The reported state is mirrored onto the owner thread even while waiting,
                        // so listeners see the device wake.
                        _cx.Post(() =>
                        {
                            if (_is_standby != standby_res.Value)
                            {
                                _is_standby = standby_res.Value;
                                OnChanged();
                            }
                        });

                        // A false value means the device is awake, which ends the wait with
                        // success.
                        if (!standby_res.Value)
                        {
                            cx.Post(on_success);
                            return;
                        }

                        if (DateTime.Now > timeout_time)
                        {
                            cx.Post(on_failure);
                            return;
                        }

                        // The device is polled again after 400 ms. For example, a device that
                        // takes 2 seconds to wake is polled about five more times.
                        cx.AddOneShotTimer(400, () => _device.RequestIsStandby(res => on_standby_poll(res)));
                    }
                    on_standby_poll(standby_res);
                });
            });
        }

        public override bool SupportsSourceSelection
        {
            get
            {
                return _device.InternalModel == "LSX";
            }
        }

        public override VolumeControlType VolumeControlType
        {
            get
            {
                return _is_standby ? VolumeControlType.OutputDevice : VolumeControlType.Amp;
            }
        }

        private void on_standby_poll(Result<bool> standby_res)
        {
            // The next poll is scheduled before the result is checked, so the loop keeps running
            // after a failed request, which leaves _is_standby as it was.
            _cx.AddOneShotTimer(_standby_interval, () =>
            {
                _device.RequestIsStandby(res =>
                {
                    _cx.Post(() => on_standby_poll(res));
                });
            });

            // OnChanged fires only when the polled value differs from the cached one.
            if (standby_res.IsSuccess && _is_standby != standby_res.Value)
            {
                _is_standby = standby_res.Value;
                OnChanged();
            }
        }
    }
}
