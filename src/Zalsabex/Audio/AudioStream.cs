/*
 * Base for audio streams that read samples into AudioBuffers and may draw on other source streams.
 * Each stream registers with its environment when it is constructed, passes on messages from its
 * sources with positions shifted by its own delay, and keeps count of the samples read. One lock
 * serialises reads and another guards the rest of the state. Disposal runs on a worker thread,
 * takes both locks in the same order as Read, and disposes the sources the stream owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio;

namespace Zalsabex.Audio {
    public abstract class AudioStream : AudioObject, IDisposable
    {
        public abstract StreamFormat Format { get; }

        public AudioStream(AudioEnv env) : base(env) {
            env.AddStream(this);
        }

        public abstract string Description { get; }

        // Safe description retrieval that doesn't throw during stream disposal
        string SafeDescription
        {
            get
            {
                try {
                    return Description;
                }
                catch {
                    return this.GetType().Name;
                }
            }
        }

        /// <summary>
        /// Adding a source twice throws. With dispose true, the source is also disposed along with
        /// this stream.
        /// </summary>
        protected void AddSourceAudioStream(AudioStream source, bool dispose = true)
        {
            lock (_lock) {
                if (_isdisposed)
                    throw new ObjectDisposedException("AudioStream");
                if (_source_streams.Contains(source))
                    throw new InvalidOperationException("Duplicate source stream");
                _source_streams.Add(source);
                if (dispose)
                    _source_streams_owned.Add(source);
                source.Message += ev_source_stream_message;
            }
        }

        protected void RemoveSourceAudioStream(AudioStream source)
        {
            lock (_lock) {
                if (_isdisposed)
                    throw new ObjectDisposedException("AudioStream");
                source.Message -= ev_source_stream_message;
                _source_streams_owned.Remove(source);
                if (!_source_streams.Remove(source))
                    throw new InvalidOperationException("unknown source stream");
            }
        }

        readonly object _readlock = new object();
        readonly object _lock = new object();
        bool _isdisposed;

        List<AudioStream> _source_streams = new List<AudioStream>();
        List<AudioStream> _source_streams_owned = new List<AudioStream>();

        /// <summary>
        /// After disposal this returns 0 instead of throwing. A positive result becomes the
        /// buffer's SampleCount and advances the position; a result of 0 leaves the buffer's count
        /// as it was.
        /// </summary>
        public int Read(AudioBuffer buf, int nsamples)
        {
            lock (_readlock) {
                lock (_lock) {
                    if (_isdisposed) return 0;
                }
                if (!CanRead)
                    throw new InvalidOperationException(String.Format("Read() is not allowed on {0}", SafeDescription));
                int ret = ReadImp(buf, nsamples);
                if (ret > 0)
                    buf.SampleCount = ret;
                if (ret < 0)
                    throw new InvalidOperationException("ReadImp must return values >= 0");
                lock (_lock) { _position_samples += ret; }
                return ret;
            }
        }

        public virtual bool CanRead { get { return false; } }
        protected virtual int ReadImp(AudioBuffer buf, int nsamples)
        {
            throw new NotSupportedException();
        }

        public event Action<AudioStream, AudioStreamMessage> Message;
        /// <summary>
        /// The shift is applied to a clone, so the message object the source passed along stays
        /// unchanged.
        /// </summary>
        void ev_source_stream_message(AudioStream source_stream, AudioStreamMessage msg)
        {
            if (InherentDelayNs > 0) {
                msg = msg.Clone();
                msg.PositionNs += InherentDelayNs;
            }
            OnMessage(msg);
        }

        void OnMessage(AudioStreamMessage msg)
        {
            if (Message != null)
                Message(this, msg);
        }

        protected void SetPositionSamples(long position)
        {
            _position_samples = position;
        }
        
        protected void SetPositionNs(long position)
        {
            _position_samples = Format.NsToSamples(position);
        }

        long _position_samples;
        public virtual long PositionSamples { get { return _position_samples; } }
        public long PositionNs { get { lock(_lock) { return Format.SamplesToNs(PositionSamples); } } }

        public virtual long? DurationSamples { get { return null; } }
        public long? DurationNs { get { return DurationSamples.HasValue ? Format.SamplesToNs(DurationSamples.Value) : (long?)null; } }

        public virtual long InherentDelayNs { get { return 0; } }
        /// <summary>
        /// Gives the largest source delay plus this stream's own delay; a stream with no sources
        /// reports 0 even when InherentDelayNs is positive.
        /// </summary>
        public long DelayNs { get { lock (_lock) { return  _source_streams.Count == 0 ? 0 : _source_streams.Max(x => x.DelayNs) + InherentDelayNs; } } }

        public virtual void DisposeImp() {}

        /// <summary>
        /// Returns at once, since the work is queued. Taking _readlock first waits for any Read in
        /// progress, and a second Dispose finds the flag set and does nothing. Owned sources are
        /// disposed through their own queued calls, and exceptions only log a warning.
        /// </summary>
        public void Dispose()
        {
            ThreadUtil.QueueUserWorkItem(_ => {
                try {
                    lock (_readlock) {
                        lock (_lock) {
                            if (_isdisposed)
                                return;
                            _isdisposed = true;
                            foreach (var source_stream in _source_streams)
                                source_stream.Message -= ev_source_stream_message;
                            foreach (var source_stream in _source_streams_owned) {
                                source_stream.Dispose();
                            }
                            Env.RemoveStream(this);
                            DisposeImp();
                        }
                    }
                } catch (Exception e) {
                    Log.WriteWarning("while closing stream: " + e.Message);
                }
            }, "AudioStream.Dispose");
        }
    }
}
