/*
 * Builds a tree of audio environments that track the streams created in them and share clip and
 * processing-speed reporting. A child's name is prefixed with its parent's name. Disposing an
 * environment disposes its children and streams and then detaches it from its parent. One lock
 * guards the lists, the disposed flag and the speed totals; once an environment is disposed,
 * adding streams or children throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex.Audio;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class AudioEnv : IDisposable
    {
        public AudioEnv(AudioEnv parent = null, string name = null)
        {
            _parent = parent;
            // An unnamed environment gets a process-wide counter name such as env000001, and a
            // child of a parent named A becomes "A -> env000002".
            _name = (_parent == null ? "" : _parent.Name + " -> ") + (name ?? String.Format("env{0:000000}", Interlocked.Increment(ref __namegen)));
        }

        public string Name {  get {  return _name; } }

        public void Dispose()
        {
            List<AudioEnv> subenvs;
            List<AudioStream> streams;
            // Snapshots are taken under the lock and disposal runs outside it, because each child
            // removes itself from this environment's list while being disposed, which would alter
            // a list being enumerated.
            lock (_lock) {
                if (_isdisposed)
                    return;
                _isdisposed = true;
                streams = _streams.ToList();
                subenvs = _subenvs.ToList();
            }

            foreach (var se in subenvs)
                se.Dispose();

            foreach (var s in streams)
                s.Dispose();

            if (_parent != null)
            {
                _parent.RemoveSubEnv(this);
            }
        }

        void WriteDebug(string s) {  Log.WriteDebug("[audio/env] [" + _name + "] " + s); }
        void WriteDebug(string s, params object[] args) {  Log.WriteDebug("[audio/env] [" + _name + "] " + String.Format(s, args)); }
        void WriteInfo(string s) {  Log.WriteInfo("[audio/env] [" + _name + "] " + s); }
        void WriteInfo(string s, params object[] args) {  Log.WriteInfo("[audio/env] [" + _name + "] " + String.Format(s, args)); }
        void WriteTrace(string s) { Log.WriteTrace("[audio/env] [" + _name + "] " + s); }
        void WriteTrace(string s, params object[] args) { Log.WriteTrace("[audio/env] [" + _name + "] " + String.Format(s, args)); }
        void WriteWarning(string s) {  Log.WriteWarning("[audio/env] [" + _name + "] " + s); }
        void WriteWarning(string s, params object[] args) {  Log.WriteWarning("[audio/env] [" + _name + "] " + String.Format(s, args)); }

        public AudioEnv CreateSubEnv(string name=null)
        {
            lock (_lock)
            {
                if (_isdisposed)
                    throw new ObjectDisposedException("AudioEnv");
                var subenv = new AudioEnv(this, name);
                _subenvs.Add(subenv);
                return subenv;
            }
        }

        void RemoveSubEnv(AudioEnv env)
        {
            lock(_lock) {
                _subenvs.Remove(env);
            }
        }
        
        internal void AddStream(AudioStream stream)
        {
            lock (_lock) {
                if (_isdisposed) throw new ObjectDisposedException("AudioEnv");
                _streams.Add(stream);
            }
        }

        /// <summary>
        /// Logs whenever the list is empty after the removal; removing a stream that is not in the
        /// list changes nothing else.
        /// </summary>
        internal void RemoveStream(AudioStream stream)
        {
            lock (_lock) {
                _streams.Remove(stream);
                if (_streams.Count == 0) {
                    WriteInfo("All streams were disposed");
                }
            }
        }

        public bool EnableSamplesClippedReporting {  get; set; }
        public event Action<long, int> SamplesClipped;
        /// <summary>
        /// Does nothing while reporting is off. Otherwise a disposed environment throws, and
        /// handlers run while _lock is held.
        /// </summary>
        public void NotifySamplesClipped(long position_ns, int nsamples)
        {
            if (!EnableSamplesClippedReporting)
                return;
            
            lock (_lock) {
                if (_isdisposed)
                    throw new ObjectDisposedException("AudioEnv");
                if (SamplesClipped != null)
                    SamplesClipped(position_ns, nsamples);
            }
        }

        double _processing_speed_audio_total;
        double _processing_speed_elapsed_total;
        public double? ProcessingSpeed { get; private set; }
        public event Action<double> ProcessingSpeedChanged;
        DateTime _last_processing_speed_update = DateTime.MinValue;
        /// <summary>
        /// Speed is total audio time over total elapsed time, passed through Utils.Roundify with
        /// 0.1, so 3000 ms of audio processed in 1000 ms gives 3.0. The event fires only when that
        /// value changes and more than a second has passed since the last change. The first call
        /// always meets the time condition, because the last update starts at DateTime.MinValue.
        /// </summary>
        public void NotifyProcessingSpeed(double audio_ms, double elapsed_ms)
        {
            lock (_lock) {
                if (_isdisposed) return; //can race at disposal

                _processing_speed_audio_total += audio_ms;
                _processing_speed_elapsed_total += elapsed_ms;
                double new_speed = _processing_speed_audio_total / _processing_speed_elapsed_total;
                new_speed = Utils.Roundify(0.1, new_speed);
                DateTime utcnow = DateTime.UtcNow;
                TimeSpan dt = utcnow - _last_processing_speed_update;

                if (new_speed != ProcessingSpeed && dt > TimeSpan.FromMilliseconds(1000)) {
                    _last_processing_speed_update = utcnow;
                    ProcessingSpeed = new_speed;
                    if (ProcessingSpeedChanged != null)
                        ProcessingSpeedChanged(new_speed);
                }
            }
        }
        
        readonly object _lock = new object();

        bool _isdisposed;
        readonly List<AudioEnv> _subenvs = new List<AudioEnv>();
        readonly List<AudioStream> _streams = new List<AudioStream>();
        readonly AudioEnv _parent;
        readonly string _name;
        /// <summary>
        /// Shared by all instances and advanced with Interlocked, so concurrent constructions still
        /// get distinct default names.
        /// </summary>
        static int __namegen;
    }
}
