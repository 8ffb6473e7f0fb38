/*
 * Adapts a Galvelin device to the UPnP zone-player and endpoint bases, with standby handling only
 * for the "LSX" internal model. For that model, the endpoint integration starts a standby poll
 * when it is constructed. Each poll result is posted back to the constructing thread, where
 * _is_standby is kept and OnChanged fires when it changes. SelectSource clears standby and then
 * re-polls until the device reports awake; Standby and ToggleStandby build on it. Other models
 * report no standby support and succeed at source selection without contacting the device.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Logging;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Transport;

using Zalsabex.Broker.Api;

public sealed class GalvelinZonePlayer: UPNPZonePlayerBase {
  public GalvelinZonePlayer(State state, IEnumerable<Endpoint> endpoints, IEnumerable<GalvelinEndpointIntegration> endpoint_integrations) : base(UPNPQuirks.Galvelin, state, endpoints, endpoint_integrations) {
  }

  protected override OutputSignalPathElementType OutputSignalPathElementType {
    get {
      return OutputSignalPathElementType.Galvelin;
    }
  }

  protected override FrozenPositionOutcome DecideFrozenPosition() {
    // Hands the base rule the position-timer bit, read with false as its default, together with
    // whether the stream ended.
    return GalvelinFrozenPositionRule(_bit_galvelin_position_timer.GetBool(false), _did_stream_end);
  }

  protected override string UPnPFlavorTag {
    get {
      return "galvelin";
    }
  }
}

public sealed class GalvelinEndpointIntegration: UPNPEndpointIntegrationBase {
  public GalvelinEndpointIntegration(State state, Module module, GalvelinDevice device) : base(state, module, device, UPNPQuirks.Galvelin) {
    _device = device;
    // Captured so device callbacks can be posted back here; every write to _is_standby runs on
    // this thread.
    _cx = CallingThread.Current;
    if (_device.InternalModel == "LSX") {
      _device.RequestIsStandby(delegate(Result<bool> res) {
        _cx.Post(delegate {
          on_standby_poll(res);
        });
      });
    }
  }

  protected override string UPnPFlavorTag {
    get {
      return "galvelin";
    }
  }

  public override Zalsabex.Audio.AudioDeviceBranding Branding {
    get {
      return Zalsabex.Audio.AudioDeviceMunge.GetBranding(Zalsabex.Audio.AudioDeviceMungeType.Galvelin, "Galvelin", _device.InternalModel, this.DescriptiveName, null);
    }
  }

  public override string AutoName {
    get {
      return null;
    }
  }

  public override string DescriptiveName {
    get {
      return "Galvelin " + _device.InternalModel;
    }
  }

  public override void Standby() {
    if (_device.InternalModel != "LSX") {
      return;
    }
    // The flag is set only after the device confirms; a failed request leaves _is_standby
    // unchanged and reports nothing.
    _device.RequestSetStandby(true, delegate(Result res) {
      if (res.IsSuccess) {
        _cx.Post(delegate {
          _is_standby = true;
          OnChanged();
        });
      }
    });
  }

  public override void ToggleStandby() {
    if (_device.InternalModel != "LSX") {
      return;
    }
    // When the device is in standby, the toggle wakes it through SelectSource and ignores the
    // result. Otherwise standby is entered.
    if (_is_standby) {
      this.SelectSource(delegate(Result x) {
      });
      return;
    }
    this.Standby();
  }

  public override bool SupportsStandby {
    get {
      return _device.InternalModel == "LSX";
    }
  }

  public override bool IsStandby {
    get {
      return _is_standby;
    }
  }

  public override void SelectSource(Base.ResultCallback cb_result) {
    if (_device.InternalModel != "LSX") {
      cb_result(Status.Success);
      return;
    }
    // The caller's thread receives cb_result, while state updates still go to _cx; the two may
    // differ.
    var cx = CallingThread.Current;
    _device.RequestSetStandby(false, delegate(Result set_res) {
      if (set_res.IsFailure) {
        cx.Post(delegate {
          cb_result(set_res);
        });
        return;
      }
      // The deadline is fixed once, after standby is cleared, and each later poll compares against
      // it.
      var timeout_time = DateTime.Now.AddSeconds(60);
      _device.RequestIsStandby(delegate(Result<bool> standby_res) {
        check_standby_res(standby_res);
      });
      // Re-schedules itself every 400 ms until the device reports awake, a request fails, or the
      // deadline passes. For example, a device that wakes after 2 s gets about five polls and then
      // Success.
      void check_standby_res(Result<bool> standby_res) {
        if (standby_res.IsFailure) {
          cx.Post(delegate {
            cb_result(standby_res);
          });
          return;
        }
        _cx.Post(delegate {
          // Compared first so OnChanged fires only on a real transition.
          if (_is_standby != standby_res.Value) {
            _is_standby = standby_res.Value;
            OnChanged();
          }
        });
        if (!standby_res.Value) {
          cx.Post(delegate {
            cb_result(Status.Success);
          });
          return;
        }
        // Checked only after a poll still reports standby, so a timeout can arrive slightly after
        // 60 s.
        if (DateTime.Now > timeout_time) {
          cx.Post(delegate {
            cb_result(Status.NetworkTimeout);
          });
          return;
        }
        cx.AddOneShotTimer(400, delegate {
          _device.RequestIsStandby(delegate(Result<bool> res) {
            check_standby_res(res);
          });
        });
      }
    });
  }

  public override bool SupportsSourceSelection {
    get {
      return _device.InternalModel == "LSX";
    }
  }

  public override VolumeControlType VolumeControlType {
    get {
      // Volume is reported as unavailable while the device is in standby.
      return _is_standby ? Api.VolumeControlType.TemporarilyUnavailable : Api.VolumeControlType.Other;
    }
  }

  private void on_standby_poll(Result<bool> standby_res) {
    // The next poll is scheduled before this result is handled, so polling continues every
    // _standby_interval ms (30000 by default) even after failed requests.
    _cx.AddOneShotTimer(_standby_interval, delegate {
      _device.RequestIsStandby(delegate(Result<bool> res) {
        _cx.Post(delegate {
          on_standby_poll(res);
        });
      });
    });
    if (standby_res.IsSuccess && _is_standby != standby_res.Value) {
      _is_standby = standby_res.Value;
      OnChanged();
    }
  }

  private readonly GalvelinDevice _device;
  private CallingThread _cx;
  private bool _is_standby = false;
  private int _standby_interval = 30000;
}
