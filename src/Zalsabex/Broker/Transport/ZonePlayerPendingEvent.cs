/*
 * Each instance holds one kind of event tied to a stream frame: a track signal with its play
 * feedback, a callback, an on-to-next flag, a clipped-sample count for a device, or a list of
 * source signal path elements. Every setter is private, so an event cannot change after it is
 * built. The kind can be told only from which fields are set.
 */
using System;
using System.Collections.Generic;

using Zalsabex.Http;
using Zalsabex.Concurrency;

using Broker = Zalsabex.Broker.Api;
using Base;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport 
{
    /// <summary>
    /// Event queued against a stream frame; each constructor fills only the fields for its kind and
    /// leaves the rest null or default.
    /// </summary>
    internal class ZonePlayerPendingEvent
    {
        public long                                                     StreamFrame                 { get; private set; }
        /// <summary>
        /// Nullable so that other kinds leave it null, while a report of zero clipped samples still
        /// reads as a non-null 0.
        /// </summary>
        public int?                                                     SamplesClipped              { get; private set; }
        public IAudioDevice?                                            Device                      { get; private set; }
        public ZonePlayerTrack?                                         Signal                      { get; private set; }
        public PlayFeedback?                                            Feedback                    { get; private set; }
        /// <summary>
        /// False for every kind except an event built with the bool constructor and passed true.
        /// </summary>
        public bool                                                     OnToNext                    { get; private set; }
        public Action?                                                  Callback                    { get; private set; }
        /// <summary>
        /// Null unless built with the source-elements constructor.
        /// </summary>
        public List<SignalPathElement>                                  SourceElements              { get; private set; }
        
        /// <summary>
        /// No constructor checks its arguments, so a null signal, callback, device or list is
        /// stored as null.
        /// </summary>
        public ZonePlayerPendingEvent(long streamframe, ZonePlayerTrack signal, PlayFeedback feedback) {
            StreamFrame             = streamframe;
            Signal                  = signal;
            Feedback                = feedback;
        }

        public ZonePlayerPendingEvent(long streamframe, Action cb) { 
            StreamFrame           = streamframe;
            Callback             = cb;
        }

        /// <summary>
        /// Passing false gives an event with every optional field null or default, so StreamFrame
        /// is its only content.
        /// </summary>
        public ZonePlayerPendingEvent(long streamframe, Boolean ontonext) {
            StreamFrame             = streamframe;
            OnToNext                = ontonext;
        }
        
        public ZonePlayerPendingEvent(long streamframe, int samples_clipped, IAudioDevice device) {
            StreamFrame             = streamframe;
            SamplesClipped          = samples_clipped;
            Device                  = device;
        }

        public ZonePlayerPendingEvent(long streamframe, List<SignalPathElement> source_elements) {
            StreamFrame             = streamframe;
            SourceElements          = source_elements;
        }
    }
}
