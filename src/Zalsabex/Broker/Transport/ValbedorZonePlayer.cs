/*
 * Combines one or more Valbedor endpoint streaming clients into one zone player that reads PCM
 * from the stream the base class supplies and sends it to every endpoint through a single
 * EndpointDataTransmitter. StartStream asks each endpoint to prepare. When the last endpoint
 * answers, _Start keeps the ones that succeeded, sorts them by Priority so index 0 is the master,
 * builds a unicast or multicast transmitter and subscribes to the master's PullData and
 * ReportDropout events. In multicast mode the slaves first sync their clocks to the master and are
 * started before the master is. Each start increments a stream id, and every late callback
 * compares against it so stale work exits.
 */
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;

using Zalsabex.Audio;
using Zalsabex.Audio.Valbedor;

using SendOrPostCallback = System.Threading.SendOrPostCallback;
using Eldelin;
using Base;
using Eldelin;

namespace Zalsabex.Broker.Transport {
  // 将多个 Valbedor 端点组合成一个 ValbedorZonePlayer
  // 根据端点数量自动选择传输模式：
  // 单端点：使用 Unicast（单播）技术
  // 多端点：使用 Multicast（多播）技术
  // 每个端点通过其 ValbedorZonePlayerEndpointStreamingClient 进行流传输

  public sealed class ValbedorZonePlayer : ZonePlayerBase {
    /// <summary>
    /// Debug output is written only when the "valbedor" command-line option is present; it is read
    /// once, for the whole process.
    /// </summary>
    private static bool _trace = CommandLine.Get("valbedor") != null;

    // ===== 核心成员变量 =====
    // _endpoints: 各端点的流传输客户端
    private List<ValbedorZonePlayerEndpointStreamingClient> _endpoints;
    // _mode: 传输模式，1 个端点选择 Unicast，多个端点选择 Multicast
    private readonly EndpointTransmitMode _mode;
    // 数据传输组件，负责将音频流传输给所有端点
    private EndpointDataTransmitter _transmitter;
    // _format: 音频格式信息（采样率、比特率、通道数等）
    private StreamFormat _format;
    // _streamidgen/_streamid: 流 ID 生成器和当前流 ID
    private int _streamidgen;
    /// <summary>
    /// Current stream id. Callbacks capture the id they were created under and return when it no
    /// longer matches, which means StartStream has run again since.
    /// </summary>
    private int _streamid;
    // _pullthread: 工作线程用于处理来自端点的数据请求
    private WorkQueueThread<int> _pullthread;
    // _dropouts: 记录最近 30 秒内的断裂情况
    private LinkedList<Dropout> _dropouts = new LinkedList<Dropout>();
    /// <summary>
    /// Set once, the first time more than three seconds of frames have dropped out within thirty
    /// seconds, so the warning is logged only once.
    /// </summary>
    private bool _toomanydropouts;

    // ===== 流传输相关 =====
    private bool _stopped = true;
    // _ep_params: Valbedor 端点流传输参数（格式、采样率、比特率、通道数等）
    // 在 Prepare 方法中被端点使用，确保所有端点以相同的格式接收数据流
    private EndpointStreamingParams _ep_params;
    /// <summary>
    /// Running frame position passed to the transmitter with each write. _Start resets it to 0, and
    /// each pull advances it by the count returned from _ReadFrames.
    /// </summary>
    private long _sent_streamframe;
    private AudioStream _stream;
    /// <summary>
    /// Sample rate of the source before GetDefaultEndpointStream. Time feedback is rescaled from
    /// the endpoint rate to this rate.
    /// </summary>
    private int _original_samplerate;
    /// <summary>
    /// Frames of silence still to emit at the head of the stream. StartStream sets this to the
    /// largest endpoint ResyncDelayInternal times the sample rate, so 0.5 at 44100 gives 22050
    /// frames. _ReadFrames consumes it.
    /// </summary>
    private int _resync_delay_samples_remaining;

    /// <summary>
    /// The debug helpers log only when _trace is set. The trace and warning helpers always log. All
    /// of them add the same prefix.
    /// </summary>
    private void WriteDebug(string s) {
      if (_trace) {
        Log.WriteDebug("[zoneplayer/valbedor] " + s);
      }
    }
    private void WriteDebug(string s, params object[] args) {
      if (_trace) {
        Log.WriteDebug("[zoneplayer/valbedor] " + string.Format(s, args));
      }
    }
    private void WriteTrace(string s) {
      Log.WriteTrace("[zoneplayer/valbedor] " + s);
    }
    private void WriteTrace(string s, params object[] args) {
      Log.WriteTrace("[zoneplayer/valbedor] " + string.Format(s, args));
    }
    private void WriteWarning(string s) {
      Log.WriteWarning("[zoneplayer/valbedor] " + s);
    }
    private void WriteWarning(string s, params object[] args) {
      Log.WriteWarning("[zoneplayer/valbedor] " + string.Format(s, args));
    }

    // 读取音频帧；流开始时先输出重新同步延迟所需的静音
    private int _ReadFrames(byte[] buf, int off, int frames, long stream_frame) {
      // Fills buf with silence first, then with stream data. For example, with 300 delay frames
      // left and 1024 requested, it writes 300 × BytesPerFrame zero bytes, reads 724 frames from
      // the stream and returns the frames read plus 300. If the delay covers the whole request, it
      // returns without reading the stream.
      try {
        // 1. 处理重新同步延迟（Resync Delay）
        int iSilenceFrames = 0;
        // 如果有剩余重同步延迟，先写入静音
        if (_resync_delay_samples_remaining > 0) {
          // 静音帧数不能超过请求帧数
          iSilenceFrames = Math.Min(_resync_delay_samples_remaining, frames);
          // 每帧静音数据大小(字节)*静音帧数
          int iSilenceSize = _format.BytesPerFrame * iSilenceFrames;
          // 静音写入输出缓冲区
          for (int x = 0; x < iSilenceSize; x++)
            buf[off++] = 0;
          // 更新剩余延迟
          _resync_delay_samples_remaining -= iSilenceFrames;
          // 如果没有剩余未读帧数，直接返回
          if (frames == iSilenceFrames) {
            return frames;
          }
          // 否则剩余需从源读取帧数
          frames -= iSilenceFrames;
        }

        // 2. 读取实际音频数据
        AudioStream stream = _stream;
        // 如果流为空，返回 0
        if (stream == null) {
          return 0;
        }

        // 每次执行时都创建新的音频缓冲
        AudioBuffer ab = new AudioBuffer(stream.Env);
        // The stream reads in samples. The remaining frame count is converted with
        // LegacyFramesToSamples, and the sample count read is converted back to frames for the
        // return value.
        int ac = stream.Read(ab, (int)stream.Format.LegacyFramesToSamples(frames));
        // 如果实际读取帧数为0，退出
        if (ac == 0) {
          // A count below the request makes OnPull set the flag it passes to the transmitter's
          // Write.
          return 0;
        }

        // 将数据复制到输出缓冲
        System.Buffer.BlockCopy(ab.ByteBuffer, 0,
          buf, off, AudioStreamUtil.ComputeByteBufferSize(stream.Format, ac));
        // 计算实际传输的帧数
        return stream.Format.SamplesToLegacyFrames(ac) + iSilenceFrames;
      }
      catch (ObjectDisposedException) {
        // A stream disposed during the read yields 0 frames, the same as the end of the stream.
        return 0;
      }
    }

    /// <summary>
    /// The mode is fixed here from the configured count: one endpoint gives Unicast and any other
    /// count gives Multicast. It is not revisited if fewer endpoints later prepare. Each
    /// integration contributes its Device.Streaming client.
    /// </summary>
    public ValbedorZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<ValbedorEndpointIntegration> endpoints)
      : base(state, realeps) {
      // 1 获取端点客户端
      _endpoints = endpoints.Select(x => x.Device.Streaming).ToList();
      
      // 2 选择传输模式
      // 单端点：使用 Unicast（单播）技术
      // 多端点：使用 Multicast（多播）技术
      if (_endpoints.Count == 1) {
        _mode = EndpointTransmitMode.Unicast;
      }
      else {
        _mode = EndpointTransmitMode.Multicast;
      }
      WriteDebug("ValbedorZonePlayer setting mode to " + _mode);
    }

    // lock 同步访问确保线程安全
    protected override void StartStream(StartStreamParameters ps) {
      // Stream setup is done under _lock and requires _stopped to be true, otherwise it throws.
      // Endpoint preparation runs outside the lock because its callbacks may continue into _Start.
      int streamid;
      List<ValbedorZonePlayerEndpointStreamingClient> endpoints;

      System.Object obj = _lock;
      lock (obj) {
        if (!_stopped) {
          throw new InvalidOperationException();
        }
        _original_samplerate = ps.Stream.Format.SampleRate;
        // One lossless Valbedor signal-path element per endpoint is passed to
        // GetDefaultEndpointStream together with the devices.
        List<OutputSignalPathElement> paths = _endpoints.Select(ep =>
            new OutputSignalPathElement(OutputSignalPathElementType.Valbedor,
              SignalPathQuality.Lossless, ep.Device.InternalModel, null)).ToList();
        // 2. 创建音频流和格式
        _stream = GetDefaultEndpointStream(ps, _endpoints.Select(x => x.Device).ToList<IAudioDevice>(), paths);
        _format = _stream.Format;
        _stopped = false;

        // 3. 设置流参数PCM格式
        _ep_params = new EndpointStreamingParams(EndpointStreamingFormat.Pcm, _format.SampleRate,
          _format.BitsPerSample, _format.Channels, false, _format.IsDts);

        // 4. 生成流ID
        // 回调中通过流 ID 判断是否仍属于当前流
        streamid = ++_streamidgen;
        // Callbacks created after this point capture streamid, so a later StartStream makes them
        // stale.
        _streamid = streamid;

        // 5. 计算同步延迟
        _resync_delay_samples_remaining = _endpoints.Max(x => (int)(x.Device.ResyncDelayInternal * _format.SampleRate));
      }

      // 6. 端点准备阶段
      List<ValbedorZonePlayerEndpointStreamingClient> prepared = new List<ValbedorZonePlayerEndpointStreamingClient>();

      // 7. 异步准备各端点
      endpoints = new List<ValbedorZonePlayerEndpointStreamingClient>();
      // Works from a snapshot of the list, because _Start later replaces _endpoints with only the
      // prepared subset.
      foreach (ValbedorZonePlayerEndpointStreamingClient endpoint in _endpoints) {
        endpoints.Add(endpoint);
      }
      if (endpoints.Count > 0) {
        // Each prepare callback decrements remaining, and the last one to arrive calls _Start with
        // the endpoints that reported success. With three endpoints and one failure, _Start
        // receives two.
        int remaining = endpoints.Count;
        foreach (ValbedorZonePlayerEndpointStreamingClient endpoint in endpoints) {
          // Per-iteration copy, so each callback sets BufferSize on its own endpoint.
          ValbedorZonePlayerEndpointStreamingClient ep = endpoint;
          WriteDebug("Calling prepare for " + ep);
          // 准备流传输参数
          ep.Prepare(_ep_params, (bool success, int bsize) => {
            // 如果对象已被销毁，直接返回
            if (_isdisposed) {
              return;
            }
            if (success) {
              // 设置端点的缓冲大小
              ep.BufferSize = bsize;
              prepared.Add(ep);
            }
            if (--remaining == 0) {
              // 所有端点都应答后，开始流传输
              _Start(streamid, prepared);
            }
          });
        }
      }
      else {
        // With no endpoints, _Start runs at once with an empty list and reports a start failure.
        _Start(streamid, prepared);
      }
    }

    private void _Start(int streamid, List<ValbedorZonePlayerEndpointStreamingClient> prepared) {
      // Returns when a newer StartStream has begun since the prepare calls went out.
      if (streamid != _streamid) {
        return;
      }

      WriteDebug("In Start");
      
      // 1. 计算最佳缓冲大小
      if (prepared.Count == 0) {
        // No endpoint prepared successfully, so the start is reported as an error.
        OnStartFailure();
        return;
      }
      int bufsize = int.MaxValue;
      foreach (ValbedorZonePlayerEndpointStreamingClient endpoint in prepared) {
        bufsize = Math.Min(endpoint.BufferSize, bufsize);
      }

      // 2. 端点排序
      // 按优先级排序，第一个端点作为主端点
      prepared.Sort((x, y) =>
          x.Priority.CompareTo(y.Priority));
      // From here on, _endpoints holds only the prepared endpoints in ascending Priority order.
      // All later code treats index 0 as the master and indexes 1 and up as slaves.
      _endpoints = prepared;

      // 3. 创建传输器
      EndpointDataTransmitter transmitter;
      // Both modes build the transmitter from the stream id, the frame size and the sample rate.
      // Multicast reserves one slot per endpoint, and NakLocalEndPoints is indexed by endpoint
      // position.
      if (_mode == EndpointTransmitMode.Unicast) {// 单播模式
        int bytesPerFrame = _ep_params.BytesPerFrame;
        int sampleRate = _ep_params.SampleRate;
        transmitter = new EndpointDataTransmitter(_mode, _streamid, bytesPerFrame, sampleRate);
        transmitter.InitUnicast();
      }
      else if (_mode == EndpointTransmitMode.Multicast) {// 多播模式
        int bytesPerFrame = _ep_params.BytesPerFrame;
        int sampleRate = _ep_params.SampleRate;
        transmitter = new EndpointDataTransmitter(_mode, _streamid, bytesPerFrame, sampleRate);
        transmitter.InitMulticast(_endpoints.Count);
      }
      else {
        OnStartFailure();
        return;
      }
      _transmitter = transmitter;

      // 4. 注册Pull事件回调
      _endpoints[0].PullData += OnPull; // 数据请求：端点从Server拉取数据 
      _endpoints[0].ReportDropout += OnReportDropout; // 数据丢失报告

      _sent_streamframe = 0;
      // PullData事件会在端点请求数据时被触发，分发到工作线程
      _pullthread = new WorkQueueThread<int>("valbedor/pullthread");
      _pullthread.Start();

      // 5. 根据传输模式，启动流传输
      // 单播模式：直接在端点上启动流
      // 多播模式：先同步各从端点时钟，再初始化从端点，最后启动主端点
      if (_mode == EndpointTransmitMode.Unicast) {
        // 单播模式
        _endpoints[0].StartUnicastStreaming(_streamid, _transmitter.NakLocalEndPoint, 
          (EndpointFeedback fb) => {
            // 仅处理当前流的反馈
            if (streamid == _streamid) {
              OnEndpointFeedback(fb);
            }
          });
      }
      else {
        // 多播模式
        _SynchronizeClocks(streamid);
      }
    }

    private void _SynchronizeClocks(int streamid) {
      // Each slave syncs to the master's clock port. remaining counts outstanding replies, and the
      // five-second timer forces completion with whichever slaves succeeded. Whichever path brings
      // remaining to 0 first calls _SynchronizationComplete, and the other then does nothing.
      if (streamid != _streamid) {
        return;
      }
      // Multicast start requires a master plus at least one slave among the prepared endpoints,
      // otherwise it throws.
      if (_endpoints.Count < 2) {
        throw new InvalidOperationException();
      }

      ValbedorZonePlayerEndpointStreamingClient masterep = _endpoints[0];
      int remaining = _endpoints.Count - 1;
      // Collects the master plus every slave whose sync succeeded. It is used for logging the
      // count and for naming the failed endpoints.
      List<ValbedorZonePlayerEndpointStreamingClient>
              newendpoints = new List<ValbedorZonePlayerEndpointStreamingClient>() { masterep };
      // 逐个从端点与主端点进行时钟同步
      for (int x = 1; x < _endpoints.Count; x++) {
        ValbedorZonePlayerEndpointStreamingClient slave = _endpoints[x];
        WriteDebug("synchronizing slave clock");
        slave.SynchronizeClock(new IPEndPoint(masterep.Device.Address, masterep.Device.ClockPort), (bool success) => {
          // 对象已被dispose，忽略直接返回
          if (_isdisposed) {
            return;
          }
          // 同步状态
          if (remaining > 0) {
            if (success) {
              newendpoints.Add(slave);
            }
            else {
              WriteWarning("Endpoint reported clock sync failure: " + slave);
            }
            if (--remaining == 0) {
              _SynchronizationComplete(streamid, newendpoints);
            }
          }
        });
      }

      // 设置5秒超时
      CallingThread.Current.AddOneShotTimer(5000, () => {
        // 对象已被dispose，忽略直接返回
        if (_isdisposed) {
          return;
        }

        // Setting remaining to 0 makes any sync reply that arrives after the timeout ignored.
        if (remaining > 0) {
          remaining = 0;
          WriteWarning("--------------------------------------------");
          WriteWarning("Some endpoints timed out while synchronizing clocks:");
          foreach (ValbedorZonePlayerEndpointStreamingClient x in _endpoints) {
            if (!newendpoints.Contains(x)) {
              WriteWarning("Failed: " + x);
            }
          }
          WriteWarning("--------------------------------------------");
          _SynchronizationComplete(streamid, newendpoints);
        }
      });
    }

    private void _SynchronizationComplete(int streamid, List<ValbedorZonePlayerEndpointStreamingClient> newendpoints) {
      if (streamid != _streamid) {
        return;
      }
      WriteDebug("{0} endpoints successfully synced clocks", newendpoints.Count);
      // 在线程池中对所有从端点启动多播流初始化
      // 等待所有从端点确认，最多等待 20 毫秒，超时则继续
      // 最后启动主端点的流传输

      int count;
      bool timedout;
      // The slaves are started on a thread-pool thread while this thread waits up to 20 ms for all
      // of them to acknowledge. The master is then started whether or not they all did.
      using (ManualResetEvent mre = new ManualResetEvent(false)) {
        object lockobj = new object();
        timedout = false;
        // 待确认的从端点数量
        count = _endpoints.Count - 1;
        if (count > 0) {
          // 异步启动多播流初始化
          CallingThread.Current.DoThreadPoolWork(cx => {
            for (int x = 1; x < _endpoints.Count; x++) {
              ValbedorZonePlayerEndpointStreamingClient ep = _endpoints[x];
              WriteDebug("start initializing stream on slave");
              // Slave x uses NakLocalEndPoints[x]. The first argument is false here and true in
              // the master's call below. Every endpoint receives ComputedBufferSize.
              ep.StartMulticastStreaming(false, _streamid, _transmitter.NakLocalEndPoints[x],
                ComputedBufferSize, _mode, (EndpointFeedback fb) => {
                  if (_isdisposed) {
                    return;
                  }
                  // 1. 仅处理当前流的反馈
                  if (streamid != _streamid) {
                    return;
                  }
                  lock (lockobj) {
                    // 2. 接收从端点确认
                    if (fb.FeedbackType == EndpointFeedbackType.StartSendingData) {
                      // 3. 完成多播从端点端初始化
                      if (_mode == EndpointTransmitMode.Multicast) {
                        WriteDebug("finish initializing stream on stlave");
                        // Registers the slave's data destination with the transmitter, using the
                        // slave's address and the port from its feedback.
                        _transmitter.FinishInitMulticast(new IPEndPoint(ep.RemoteEndPoint.Address, fb.Port));
                      }
                      // 4. 所有从端点确认且未超时则通知等待方
                      if (--count == 0) {
                        // timedout is checked under lockobj, so an acknowledgement that arrives
                        // after the wait never sets mre once the using block has disposed it.
                        if (!timedout) {
                          mre.Set();
                        }
                      }
                    }
                  }
                });
            }
          });
        }

        // 等待所有从端点确认，最多等待20毫秒
        mre.WaitOne(20, false);
        // 仅处理当前流
        if (streamid != _streamid) {
          // A newer stream started during the wait, so the master is not started for this one.
          return;
        }
        lock (lockobj) {
          // From here on, late slave acknowledgements still register with the transmitter but skip
          // mre.Set.
          timedout = true;
        }
      }

      // The master starts last. Its feedback goes to OnEndpointFeedback, where StartPlayback
      // releases the slaves at the master's start time.
      WriteDebug("start stream on master");
      // 仅处理当前流的反馈
      _endpoints[0].StartMulticastStreaming(true, _streamid, _transmitter.NakLocalEndPoints[0],
        ComputedBufferSize, _mode, (EndpointFeedback fb) => {
          if (streamid == _streamid) {
            OnEndpointFeedback(fb);
          }
        });
    }

    /// <summary>
    /// Returns the smallest BufferSize across the current endpoints, so each endpoint is given a
    /// size it reported it can hold. For example, 8192 and 4096 give 4096. Throws when _endpoints
    /// is empty.
    /// </summary>
    private int ComputedBufferSize {
      get {
        int bufsize = int.MaxValue;

        foreach (ValbedorZonePlayerEndpointStreamingClient client in _endpoints) {
          bufsize = Math.Min(client.BufferSize, bufsize);
        }

        if (bufsize == int.MaxValue) {
          throw new InvalidOperationException();
        }

        return bufsize;
      }
    }

    protected override void EndStream() {
      // 仅在当前流已经启动时执行下列代码
      lock (_lock) {
        // A second call, or a call after OnDone, returns here because _stopped is already true.
        if (_stopped) {
          return;
        }
        _stopped = true;

        WriteDebug("Ending Stream     ----------------------------------------------------------------------------->");

        foreach (ValbedorZonePlayerEndpointStreamingClient endpoint in _endpoints) {
          // Each endpoint is told to flush, and the result is ignored.
          endpoint.FlushBuffer((bool b) => {
          });
        }

        // The transmitter, the event handlers and the pull thread exist only if _Start reached
        // transmitter creation, so their teardown is tied to the transmitter.
        if (_transmitter != null) {
          WriteDebug("Disposing Transmitter");
          _transmitter.Dispose();
          _transmitter = null;
          _dropouts.Clear();

          _endpoints[0].PullData -= OnPull;
          _endpoints[0].ReportDropout -= OnReportDropout;

          if (_pullthread != null) {
            _pullthread.Stop();
            _pullthread = null;
          }
        }
      }
    }

    private void OnPull(int streamid, int frames) {
      // Raised by the master when it wants more frames. Requests tagged with an older stream id
      // are logged and dropped.
      if (_isdisposed) {
        return;
      }
      // 仅处理当前流的请求
      if (streamid != _streamid) {
        WriteWarning("tried to pull from bad streamid " + streamid + " != " + _streamid);
        return;
      }

      // Posting to the single pull thread serialises reads and updates of _sent_streamframe.
      _pullthread.Post((object a) => {
        if (_isdisposed) {
          return;
        }
        // 读取所需帧数并通过传输器发送到所有端点

        int size = frames * _ep_params.BytesPerFrame;
        byte[] buffer = SharedBufferPool.Instance.GetBuffer(size);
        int size2 = _ReadFrames(buffer, 0, frames, _sent_streamframe);
        // True when the source returned fewer frames than requested.
        bool flag = size2 < frames;
        if (_isdisposed || _transmitter == null) {
          return;
        }
        // When the transmitter reports the last sequence number sent, every endpoint is told it
        // was transmitted.
        _transmitter.Write(_sent_streamframe, 1f, 1f, flag, buffer, 0, size2, new Callback<int>((int lastseq) => {
          if (_isdisposed) {
            return;
          }
          // 通知所有端点数据已传输
          foreach (ValbedorZonePlayerEndpointStreamingClient client in _endpoints) {
            client.DataWasTransmitted(_streamid, lastseq);
          }
        }));
        SharedBufferPool.Instance.ReleaseBuffer(buffer);
        // Advances by frames actually read, silence included, so the next write carries the
        // following position.
        _sent_streamframe += size2;
        Thread.Sleep(10);
      });
    }

    private void OnEcho(string echodata) {
    }

    /// <summary>
    /// Detaches the master's handlers and reports the stream as stopped with an error.
    /// </summary>
    private void OnStartFailure() {
      WriteWarning("Failure to start stream");

      _endpoints[0].PullData -= OnPull;
      _endpoints[0].ReportDropout -= OnReportDropout;

      OnStreamEnded(PlayFeedbackType.StoppedError);
    }

    private void OnDone() {
      // _stopped makes this run once per stream. It also makes a later EndStream return early.
      if (_stopped) {
        return;
      }
      _stopped = true;

      _endpoints[0].PullData -= OnPull;
      _endpoints[0].ReportDropout -= OnReportDropout;
      OnStreamEnded(PlayFeedbackType.StoppedNaturally);
    }

    private void OnEndpointFeedback(EndpointFeedback fb) {
      switch (fb.FeedbackType) {
        case EndpointFeedbackType.StartSendingData: {
            // 根据不同传输模式完成传输器初始化并启动
            System.Net.IPAddress address = _endpoints[0].RemoteEndPoint.Address;

            if (_mode == EndpointTransmitMode.Unicast) {
              // 单播模式
              _transmitter.FinishInitUnicast(new IPEndPoint(address, fb.Port));
              _transmitter.Start();
            }
            else {
              // 多播模式
              _transmitter.FinishInitMulticast(new IPEndPoint(address, fb.Port));
              _transmitter.Start();
            }
            break;
          }
        case EndpointFeedbackType.StartPlayback: {
            // 多播模式下通知从端点按主端点的开始时间播放
            if (_mode == EndpointTransmitMode.Multicast) {
              // Slaves begin playback at the start time the master reported, so all endpoints play
              // in step.
              for (int x = 1; x < _endpoints.Count; x++) {
                _endpoints[x].StartMulticastSlaveStream(fb.StartTime);
              }
            }
            break;
          }
        case EndpointFeedbackType.Time: {
            // 按原始采样率换算流时间
            double num = (double)_original_samplerate / (double)_format.SampleRate;
            double num2 = fb.Sample * num;
            
            OnStreamTime((long)num2);
            break;
          }
        case EndpointFeedbackType.Echo: {
            // 处理端点返回的数据回应
            OnEcho(fb.EchoData);
            break;
          }
        case EndpointFeedbackType.Done: {
            // 端点通知传输完成
            OnDone();
            break;
          }
        default:
          // Any feedback type not handled above throws.
          throw new InvalidOperationException();
      }
    }

    protected override void PauseStream() {
      // Every endpoint is paused, and the results are ignored.
      foreach (ValbedorZonePlayerEndpointStreamingClient endpoint in _endpoints) {
        endpoint.Pause((bool b) => {
        });
      }
    }

    protected override void UnpauseStream() {
      // The master resumes first. The s and t it returns are passed unchanged to every slave after
      // the slaves resync their clocks, using the same count-plus-five-second-timeout pattern as
      // the start.
      ValbedorZonePlayerEndpointStreamingClient master = _endpoints[0];
      master.UnpauseMaster((bool b, long s, long t) => {
        // 对象已被dispose，直接返回
        if (_isdisposed) {
          return;
        }

        // 只有一个端点时无需同步从端点
        if (_endpoints.Count == 1) {
          return;
        }

        int remaining = _endpoints.Count - 1;
        List<ValbedorZonePlayerEndpointStreamingClient>
                newendpoints = new List<ValbedorZonePlayerEndpointStreamingClient>() { master };
        for (int x = 1; x < _endpoints.Count; x++) {
          ValbedorZonePlayerEndpointStreamingClient slave = _endpoints[x];
          slave.SynchronizeClock(new IPEndPoint(master.Device.Address, master.Device.ClockPort), (bool success) => {
            // 对象已被dispose，忽略直接返回
            if (_isdisposed) {
              return;
            }
            if (remaining > 0) {
              if (success) {
                newendpoints.Add(slave);
              }
              else {
                WriteWarning("Endpoint reported clock sync failure: " + slave);
              }
              if (--remaining == 0) {
                _DoSlaveUnpause(s, t);
              }
            }
          });
        }

        // 设置一个 5 秒的超时计时器
        CallingThread.Current.AddOneShotTimer(5000, () => {
          // 对象已被dispose，忽略直接返回
          if (_isdisposed) {
            return;
          }

          if (remaining > 0) {
            remaining = 0;
            WriteWarning("--------------------------------------------");
            WriteWarning("Some endpoints timed out while synchronizing clocks for unpause:");
            foreach (ValbedorZonePlayerEndpointStreamingClient x in _endpoints) {
              if (!newendpoints.Contains(x)) {
                WriteWarning("Failed: " + x);
              }
            }
            WriteWarning("--------------------------------------------");
            _DoSlaveUnpause(s, t);
          }
        });
      });

      // 恢复播放：先恢复主端点，从端点重新与主端点同步时钟后再恢复
    }

    private void _DoSlaveUnpause(long s, long t) {
      // Every slave in _endpoints is unpaused, including those whose clock sync failed or timed
      // out.
      for (int x = 1; x < _endpoints.Count; x++) {
        _endpoints[x].UnpauseSlave(s, t, (bool bp) => {
        });
      }
    }

    private void OnReportDropout(int streamid, int frames) {
      if (_isdisposed) {
        return;
      }
      // 仅处理当前流的报告
      if (streamid != _streamid) {
        WriteWarning("dropout report from bad streamid " + streamid + " != " + _streamid);
        return;
      }
      // 追踪最近30秒内的音频丢失情况，超过阈值（3秒）时记录警告
      DateTime thirtysecondsago = DateTime.Now - new TimeSpan(0, 0, 30);

      // 1. 清理过期的断裂记录
      while (_dropouts.Count > 0 && _dropouts.First.Value.Time < thirtysecondsago) {
        _dropouts.RemoveFirst();
      }

      // 2. 添加新的断裂记录
      _dropouts.AddLast(new Dropout(frames));
      // 3. 计算总断裂帧数
      int totalframes = 0;
      foreach (Dropout d in _dropouts) {
        totalframes += d.Frames;
      }

      // 4. 检查断裂率
      if (totalframes > _format.SampleRate * 3) {
        if (!_toomanydropouts) {
          WriteWarning("Too many dropouts (>3s dropped out in the last 30s). Killing stream");
          _toomanydropouts = true;
        }
      }
    }

    protected override void Dispose(bool disposing) {
      // Detaches the handlers attached to the master.
      _endpoints[0].PullData -= OnPull;
      _endpoints[0].ReportDropout -= OnReportDropout;
    }

    /// <summary>
    /// One dropout report: its frame count and the time it was recorded, which the thirty-second
    /// window uses.
    /// </summary>
    private class Dropout {
      public readonly int Frames;
      public readonly DateTime Time = DateTime.Now;
      public Dropout(int frames) { Frames = frames; }
    }

  }
}
