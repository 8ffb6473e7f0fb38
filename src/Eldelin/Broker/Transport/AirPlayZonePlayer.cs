using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using Eldelin.Broker.Api;
using Zalsabex.Audio;
using Base;
using Zalsabex.Search.Utils;
using Zalsabex.Litetime;

namespace Eldelin.Broker.Transport {
  /// <summary>
  /// AirPlay zone. Can implement connecting to several AirPlay devices.
  /// </summary>
  public sealed class AirPlayZonePlayer : ZonePlayerBase, IDisposable {
    // Fields
    private readonly List<AirPlayDevice> _devices;
    private List<AirPlayDevice> _current_devices = new List<AirPlayDevice>();
    bool _ispaused;
    int _start_seq, _stream_seq;
    List<AirPlayEndpointIntegration> _eps = new List<AirPlayEndpointIntegration>();
    AutoResetEvent _ev = new AutoResetEvent(false);
    int _original_samplerate;
    long _streamframe;
    AudioStream _stream;

    // Constructor
    public AirPlayZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<AirPlayEndpointIntegration> eps)
              : base(state, realeps) {
      _eps = eps.ToList();
      _devices = eps.Select(x => x.Device).ToList();
      foreach (var ep in eps)
        ep.PlaybackPrevented += ev_playbackprevented;
    }

    /// <summary>
    /// Tears down every active device and tells all endpoints, as the prevented endpoint's group is
    /// streamed as one.
    /// </summary>
    void ev_playbackprevented(AirPlayEndpointIntegration ep) {
      SentryHelper.AddBreadcrumb(string.Format("AirPlay playback prevented, tearing down"), "device", Crumb.Warning);
      foreach (var device in _current_devices)
        if (device.Client != null)
          device.Client.Teardown(result => {
            device.Disconnect();
          });
      foreach (var e in _eps)
        e.NotifyTeardown();
    }

    /// <summary>
    /// Handles reading frames from the stream.
    /// </summary>
    /// <param name="buf">Buffer containing the stream.</param>
    /// <param name="off">Offset for the stream.</param>
    /// <param name="frames">Amount of frames to read.</param>
    /// <param name="stream_frame">Stream to read frames from.</param>
    int _ReadFrames(byte[] buf, int off, int frames, long stream_frame) {
      try {
        var stream = _stream;
        if (stream == null)
          return 0;

        var fmt = stream.Format;
        var result_buffer = new Zalsabex.Audio.AudioBuffer(stream.Env);

        // The stream counts samples across all channels while callers work in legacy frames, so
        // the count is converted both ways.
        int sample_count = stream.Read(result_buffer, (int)fmt.LegacyFramesToSamples(frames));
        if (sample_count == 0)
          return 0;

        System.Buffer.BlockCopy(result_buffer.ByteBuffer, 0, buf, off,
          Zalsabex.Audio.AudioStreamUtil.ComputeByteBufferSize(fmt, sample_count));

        return fmt.SamplesToLegacyFrames(sample_count);

      } catch (ObjectDisposedException) {
        return 0;
      }
    }

    /// <summary>
    /// Starts the stream.
    /// </summary>
    /// <param name="ps">Start stream parameters containing the stream parameters.</param>
    protected override void StartStream(StartStreamParameters ps) {
      lock (ason) {
        // Kept to scale the reported stream time back to the source rate, since devices are always
        // fed 44100 Hz.
        _original_samplerate = ps.Stream.Format.SampleRate;
        var signal_path = _devices.Select(device =>
            new OutputSignalPathElement(OutputSignalPathElementType.External, Eldelin.Broker.Api.SignalPathQuality.Lossy, device.InternalModel,
            device.DeviceData.AirPlayVersion > 0 ? device.DeviceData.AirPlayVersion.ToString() : null)
          ).ToList();

        _stream = GetDefaultEndpointStream(ps, _devices.Select(x => (IAudioDevice)x).ToList(), signal_path);

        // _streamframe is reset only on a fresh start, so unpause goes on from where the stream
        // stopped.
        _Prepare(devices => {
          lock (ason) {
            _streamframe = 0;
            _Locked_StartStream(devices);
          }
        });
      }
    }

    /// <summary>
    /// Handles the preperation phase of the AirPlay zone.
    /// </summary>
    /// <param name="cb_devices">Callback action of type List<AirPlayDevice> to be executed.</param>
    private void _Prepare(Action<List<AirPlayDevice>> cb_devices) {
      // Each call bumps the sequence; a callback from an older prepare sees a mismatch and does
      // nothing.
      var start_seq = ++_start_seq;
      _ispaused = false;
      // One count per device in every group plus one for the closing finish() below, so the
      // callback cannot fire while the loop is still adding devices.
      var remaining = _devices.Sum(x => x.GroupCount) + 1;
      var prepared_devices = new List<AirPlayDevice>();
      Action finish = () => {
        // The callback fires only once every device has answered, at least one is ready, and no
        // newer prepare has started.
        if (--remaining == 0)
          if (prepared_devices.Count > 0)
            if (start_seq == _start_seq)
              cb_devices(prepared_devices);
      };
      foreach (var device in _devices) {
        foreach (var d in device.Devices) {
          var device_in_group = d;
          if (device_in_group.Client != null && device_in_group.Client.IsPrepared) {
            prepared_devices.Add(device_in_group);
            finish();
          } else if (device_in_group.Client != null) {
            device_in_group.Client.Prepare_44100_16_2(res => { if (res.IsSuccess) { prepared_devices.Add(device_in_group); } finish(); });
          } else {
            // When connect fails, finish() is still called for this device, so remaining can
            // reach zero and the other devices can start.
            device_in_group.Connect(connect_result => {
              if (connect_result.IsSuccess)
                device_in_group.Client.Prepare_44100_16_2(result => {
                  if (result.IsSuccess)
                    prepared_devices.Add(device_in_group);
                  finish();
                });
              else
                finish();
            });
          }
        }
      }
      finish();
    }

    /// <summary>
    /// Handles the starting the stream.
    /// Handles the starting of the stream for the devices given.
    /// </summary>
    /// <param name="devices">List of current AirPlayDevices.</param>
    private void _Locked_StartStream(IList<AirPlayDevice> devices) {
      foreach (var e in _eps)
        e.UpdateToLastPosition();

      _ispaused = false;
      _current_devices.Replace(devices);
      // Bumping the sequence stops any older sender thread at its next loop check.
      var stream_seq = ++_stream_seq;
      new Thread(() => {
        try {
          var start = DateTime.Now;
          double next_packet_time = 0;
          // 44100 frames × 2 channels × 2 bytes = 176400 bytes; each round uses only the first 352
          // × 4 = 1408.
          byte[] temp_buf = new byte[44100 * 4]; // Room for one second of 16-bit stereo frames
          while (stream_seq == _stream_seq) {
            if (_ispaused)
              return;
            var now = (DateTime.Now - start).TotalSeconds;
            // Sends packets to catch up with wall-clock time: each carries 352 frames, about 7.98
            // ms at 44100 Hz.
            while (next_packet_time < now) {
              byte[] buf = new byte[1408];
              var read = _ReadFrames(temp_buf, 0, 352, _streamframe);
              Buffer.BlockCopy(temp_buf, 0, buf, 0, read * 4);
              if (read > 0) {
                foreach (var device in devices)
                  device.Client.WriteFrames(buf);
                // Rechecked so a thread that has just been superseded does not report time for the
                // new stream.
                if (_stream_seq == stream_seq)
                  OnStreamTime((long)(_streamframe * (_original_samplerate / 44100.0)));
                next_packet_time += 352.0 / 44100.0;
                _streamframe += read;
              }
              // A short read is taken as the end of the stream: after 2 s the end is reported,
              // then after 5 more s the devices are torn down unless a new start has happened.
              if (read < 352) {
                CallingThread.Current.AddOneShotTimer(2000, () => {
                  if (stream_seq != _stream_seq)
                    return;
                  lock (ason) {
                    OnStreamEnded();
                    var comporarystartsequence = _start_seq;
                    CallingThread.Current.AddOneShotTimer(5000, () => {
                      try {
                        if (comporarystartsequence != _start_seq || _isdisposed)
                          return;

                        foreach (var device in _current_devices) {
                          device.Client.Teardown(result => {
                            device.Disconnect();
                          });
                        }
                        foreach (var e in _eps)
                          e.NotifyTeardown();
                      } catch { }
                    });
                  }
                });
                return;
              }
            }
            // Waits up to 20 ms; pause and end set the event so the loop wakes and checks its
            // flags at once.
            _ev.WaitOne(20);
          }
        } catch (Exception exception) {
          Log.WriteError("[zoneplayer/airplay] Error during streaming: " + exception);
        }
      }) { IsBackground = true }.Start();

      foreach (var device in devices)
        _Heartbeat(device, stream_seq);
    }

    /// <summary>
    /// The most important function is to keep the Airplay communication open and connected.
    /// Devices terminate comms if they do not receive a heartbeat every 20 seconds.
    /// </summary>
    /// <param name="device">Device to send the signal to.</param>
    /// <param name="stream_seq">Current stream sequence number.</param>
    private void _Heartbeat(AirPlayDevice device, int stream_seq) {
      if (stream_seq != _stream_seq)
        return;
      if (device.Client == null)
        return;
      // The next beat is scheduled only after a successful one, so a single failure stops the
      // heartbeat for that device.
      device.Client.Feedback(result => {
        if (result.IsSuccess)
          CallingThread.Current.AddOneShotTimer(20000, () => _Heartbeat(device, stream_seq));
      });
    }

    /// <summary>
    /// Handles the ending of the stream.
    /// Keep devices connected but flush and stop playback.
    /// </summary>
    protected override void EndStream() {
      lock (ason) {
        if (_current_devices.Count == 0) { //Nothing is playing
          _start_seq += 1; // A prepare still pending must not start streaming
          return;
        }
        // Bumping both sequences stops the sender thread and cancels any pending prepare or
        // delayed teardown.
        _stream_seq += 1;
        _start_seq += 1;
        _ispaused = false;
        foreach (var device in _current_devices)
          if (device.IsConnected)
            device.Client.SetFirstSync();
        _ev.Set();
        _FlushThenTeardown();
        _current_devices.Clear();
      }
      // Sleeps outside the lock, so callbacks that need ason can finish meanwhile.
      Thread.Sleep(200); // Delay allow AirPlay to stop all tasks/threads
    }

    /// <summary>
    /// Handles the pausing of the stream.
    /// </summary>
    protected override void PauseStream() {
      lock (ason) {
        if (_current_devices.Count == 0)
          return;
        // Devices are flushed at once but only torn down after 5 s if no start happens; unpause
        // bumps _start_seq and so cancels the teardown.
        _FlushThenTeardown();
        _ispaused = true;
        foreach (var device in _current_devices)
          if (device.IsConnected)
            device.Client.SetFirstSync();
        _ev.Set();
      }
    }

    /// <summary>
    /// Handles the unpausing of the stream.
    /// </summary>
    protected override void UnpauseStream() {
      lock (ason) {
        if (_current_devices.Count == 0)
          return;
        _ispaused = false;
        // The prepare callback takes ason, as the one in StartStream does.
        _Prepare(devices => {
          if (devices.Count == 0)
            return;
          lock (ason) {
            _Locked_StartStream(devices);
          }
        });
      }
    }

    /// <summary>
    /// Handles the flushing and tearing down of devices.
    /// </summary>
    private void _FlushThenTeardown() {
      int start_seq;
      List<AirPlayDevice> devices_to_teardown;

      lock (ason) {
        foreach (var device in _current_devices)
          if (device.Client != null)
            device.Client.Flush(result => { });

        devices_to_teardown = _current_devices.ToList();
        start_seq = _start_seq;

        //Background cleanup
        CallingThread.Current.AddOneShotTimer(5000, () => {
          // A newer start, end or dispose since scheduling cancels this teardown.
          if (start_seq != _start_seq || _isdisposed)
            return;

          foreach (var device in devices_to_teardown) {
            if (device.Client != null)
              device.Client.Teardown(result => device.Disconnect());
          }

          foreach (var e in _eps)
            e.NotifyTeardown();
        });
      }
    }

    /// <summary>
    /// Handles the disposal of resources.
    /// </summary>
    /// <param name="disposing">Whether or not to dispose of the object. </param>
    protected override void Dispose(bool disposing) {
      foreach (var e in _eps)
        e.PlaybackPrevented -= ev_playbackprevented;
    }
  }
}
