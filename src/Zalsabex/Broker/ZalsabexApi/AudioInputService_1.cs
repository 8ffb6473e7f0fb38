/*
 * Serves audio-input requests one at a time: each request becomes a work item, and a flag plus a
 * FIFO queue make sure only one item runs, so handlers never interleave across their awaits.
 * begin_session creates a transport session for a decoded zone id and stores it by session id. It
 * keeps that request's context open to stream Next/Previous controls and, at the end, the reason
 * the session ended. The other requests look a session up by id and forward to it. play keeps its
 * own request open and turns each playback feedback into a Continue or Complete reply, and JSON
 * errors thrown by any handler become InvalidRequest.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Text;
using System.Linq;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.ZalsabexApi
{
    public class AudioInputService_1 : ApiService
    {
        /// <summary>
        /// Gives access to Transport, which creates the sessions.
        /// </summary>
        private readonly State _state;
        /// <summary>
        /// Live sessions keyed by session id; added in begin_session and removed only by that
        /// session's Ended handler, so later lookups for an ended session report SessionNotFound.
        /// </summary>
        private readonly Dictionary<string, Transport.AudioInputSession> _sessions = new();
        /// <summary>
        /// Work items waiting for the running one, kept FIFO so requests are handled in arrival
        /// order.
        /// </summary>
        private readonly Queue<Func<Task>> _workqueue = new();
        /// <summary>
        /// True while a work item runs; decides whether a new request starts now or waits in the
        /// queue.
        /// </summary>
        private bool _inprogress;

        public IList<string> ServiceIds => new[] { "com.roonlabs.audioinput:1" };

        public AudioInputService_1(State state)
            => _state = state;

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, Base.JDictionary request)
        {
            // The handler is wrapped rather than run here so the serialization below decides when
            // it starts.
            var workitem = new Func<Task>(async () =>
            {
                try
                {
                    switch (reqname)
                    {
                        case "begin_session":
                            await req_begin_session(rcx, request);
                            break;

                        case "end_session":
                            await req_end_session(rcx, request);
                            break;

                        case "update_transport_controls":
                            await req_update_transport_controls(rcx, request);
                            break;

                        case "update_track_info":
                            await req_update_track_info(rcx, request);
                            break;

                        case "clear":
                            await req_clear(rcx, request);
                            break;

                        case "play":
                            await req_play(rcx, request);
                            break;

                        default:
                            rcx.Complete("InvalidRequest");
                            break;
                    }
                }
                catch (JSONExtensions.JSONException e)
                {
                    // Only JSONException is turned into a reply, with its message attached; this
                    // includes unknown slot or type names rejected by ParseSlot and
                    // ParseTrackType.
                    rcx.Complete("InvalidRequest", new() { { "message", e.Message } });
                }
            });
            
            // When idle, the item starts at once; otherwise it waits behind the running item and
            // any earlier queued ones.
            if (!_inprogress)
            {
                StartWorkItem(workitem);
            }
            else
            {
                _workqueue.Enqueue(workitem);
            }            
        }

        /// <summary>
        /// Not awaited by its caller. It runs one item, then in finally clears the flag and chains
        /// to the next queued item, so the queue drains one item at a time even when an item
        /// throws.
        /// </summary>
        private async void StartWorkItem(Func<Task> workitem)
        {
            // Set before the first await, so any request arriving while this item is suspended
            // goes to the queue.
            _inprogress = true;
            try
            {
                await workitem();
            }
            finally
            {
                _inprogress = false;;
            
                // The chained call runs synchronously up to its first await, so _inprogress is
                // true again before this method returns.
                if (_workqueue.Count > 0)
                    StartWorkItem(_workqueue.Dequeue());
            }
        }

        private bool TryGetSession(string session_id, out Transport.AudioInputSession session)
            => _sessions.TryGetValue(session_id, out session);

        private async Task req_begin_session(ApiRequestContext rcx, Base.JDictionary request)
        {
            Base.Log.WriteInfo("begin session");
            
            var zone_id = request.GetString("zone_id");
            var display_name = request.GetString("display_name");
            var icon_url = request.GetString("icon_url");
            var controls = request.GetOptObject("controls", Transport.AudioInputTransportControls.FromJson);
            
            // A zone_id that does not decode as a Sooid is rejected before any session is created.
            if (!System.Sooid.TryDecode(zone_id, out var sooid))
            {
                rcx.Complete("InvalidRequest");
                return;
            }

            var result = await _state.Transport.CreateSession(sooid, display_name, icon_url, controls);
            // A missing zone completes the request with ZoneNotFound, and no session is stored.
            if (result.Status == Base.Status.NotFound)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            var session = result.Value;
            // A client disconnect ends the session with reason Disconnected, which the Ended
            // handler below reports as ZoneLost.
            rcx.Client.Disconnected += () =>
            {
                session.End(Transport.AudioInputSessionEndReason.Disconnected);
            };

            // The indexer replaces any existing entry with the same session id.
            _sessions[session.SessionId] = session;
            // Only Next and Previous are forwarded to the client, as TransportControl messages on
            // this begin_session context; other controls are ignored.
            session.Control += (a, control) =>
            {
                switch (control)
                {
                    case Transport.AudioInputTransportControl.Next:
                        rcx.Continue("TransportControl", new Base.JDictionary { { "control", "next" } }, true);
                        break;

                    case Transport.AudioInputTransportControl.Previous:
                        rcx.Continue("TransportControl", new Base.JDictionary { { "control", "previous" } }, true);
                        break;
                }
            };
            // Removes the session and closes the begin_session request, so that request stays open
            // for the whole life of the session.
            session.Ended += (a, reason) =>
            {
                _sessions.Remove(session.SessionId);
                if (reason == Transport.AudioInputSessionEndReason.Disconnected)
                    rcx.Complete("ZoneLost");
                else
                    rcx.Complete("SessionEnded");
            };
            
            // Continue rather than Complete, so rcx stays usable for the control and end events
            // wired above.
            rcx.Continue("SessionBegan", new() { { "session_id", session.SessionId } });
        }

        private async Task req_end_session(ApiRequestContext rcx, Base.JDictionary request)
        {
            var session_id = request.GetString("session_id");
            if (TryGetSession(session_id, out var session))
            {
                // SessionEnded here answers the end_session request itself; the begin_session
                // context is completed separately by the Ended handler registered there.
                await session.End(Transport.AudioInputSessionEndReason.ClientEnded);
                rcx.Complete("SessionEnded");
            }
            else
            {
                rcx.Complete("SessionNotFound");
            }
        }

        private async Task req_update_transport_controls(ApiRequestContext rcx, Base.JDictionary request)
        {
            var session_id = request.GetString("session_id");
            if (_sessions.TryGetValue(session_id, out var session))
            {
                // controls is read with GetObject here, whereas begin_session reads it with
                // GetOptObject.
                await session.UpdateTransportControls(request.GetObject("controls", Transport.AudioInputTransportControls.FromJson));
                rcx.Complete("Success");
            }
            else
            {
                rcx.Complete("SessionNotFound");
            }
        }

        private async Task req_update_track_info(ApiRequestContext rcx, Base.JDictionary request)
        {
            var session_id = request.GetString("session_id");
            var track_id = request.GetString("track_id");
            // All fields are parsed before the session lookup, so a malformed request is answered
            // InvalidRequest even when the session id is unknown.
            var info = request.GetObject("info", Transport.AudioInputTrackInfo.FromJson);
            var position_ms = request.GetOptInt("track_position_ms");
            if (TryGetSession(session_id, out var session))
            {
                // The queue slot is checked before the play slot; the track id only has to match
                // whichever slot currently holds that track.
                if (session.QueueSlot?.TrackId == track_id)
                {
                    await session.QueueSlot.UpdateTrackInfo(position_ms, info);
                    rcx.Complete("Success");
                }
                else if (session.PlaySlot?.TrackId == track_id)
                {
                    await session.PlaySlot.UpdateTrackInfo(position_ms, info);
                    rcx.Complete("Success");
                }
                else
                {
                    rcx.Complete("TrackNotFound");
                }
            }
            else
            {
                rcx.Complete("SessionNotFound");
            }
        }

        private async Task req_clear(ApiRequestContext rcx, Base.JDictionary request)
        {
            var session_id = request.GetString("session_id");
            if (TryGetSession(session_id, out var session))
            {
                var track_id = request.GetOptString("track_id");
                var slots = request.GetStringList("slots");
                
                // A slot is cleared when track_id names the track in it or slots lists it. For
                // example, with track_id "t1" in the queue slot and slots ["play"], this calls
                // Clear(true, true). If nothing matches, it calls Clear(false, false) and still
                // replies Success.
                await session
                    .Clear((track_id != null && (session.PlaySlot?.TrackId == track_id)) || (slots?.Contains("play") == true),
                           (track_id != null && (session.QueueSlot?.TrackId == track_id)) || (slots?.Contains("queue") == true));
                
                rcx.Complete("Success");
            }
            else
            {
                rcx.Complete("SessionNotFound");
            }
        }
        /// <summary>
        /// Accepts only "play" and "queue"; any other name throws JSONException, which
        /// OnRequestReceived answers with InvalidRequest.
        /// </summary>
        private Transport.AudioInputSlot ParseSlot(string s)
        {
            switch (s)
            {
                case "play":
                    return Transport.AudioInputSlot.Play;

                case "queue":
                    return Transport.AudioInputSlot.Queue;

                default:
                    throw new JSONExtensions.JSONException("invalid slot name: '" + s + "'");
            }
        }
        /// <summary>
        /// Accepts only "track" and "channel"; other values end as InvalidRequest, the same way as
        /// in ParseSlot.
        /// </summary>
        private Transport.AudioInputTrackType ParseTrackType(string s)
        {
            switch (s)
            {
                case "track":
                    return Transport.AudioInputTrackType.Track;

                case "channel":
                    return Transport.AudioInputTrackType.Channel;

                default:
                    throw new JSONExtensions.JSONException("invalid track type: '" + s + "'");
            }
        }

        private async Task req_play(ApiRequestContext rcx, Base.JDictionary request)
        {
            var session_id = request.GetString("session_id");
            var track_id = request.GetOptString("track_id");
            // The type and slot are parsed before the session lookup, so an invalid name gets
            // InvalidRequest even for an unknown session.
            var type = ParseTrackType(request.GetString("type"));
            var slot = ParseSlot(request.GetString("slot"));
            var media_url = request.GetString("media_url");
            var media_start_ms = request.GetOptInt("media_start_ms");
            var media_end_ms = request.GetOptInt("media_end_ms");
            var seek_position_ms = request.GetOptInt("seek_position_ms");
            var info = request.GetObject("info", Transport.AudioInputTrackInfo.FromJson);
            
            Base.Log.WriteInfo($"PLAY session_id={session_id} slot={slot}");
            
            if (TryGetSession(session_id, out var session))
            {
                // The play request stays open. Playing, Paused, Unpaused and Time are sent with
                // Continue, while the terminal outcomes from StoppedUser to Cleared close it with
                // Complete.
                await session.Play(track_id, type, slot, media_url, media_start_ms, media_end_ms, seek_position_ms, info,
                                   feedback =>
                                   {
                                        switch (feedback.Type)
                                        {
                                            case Transport.AudioInputPlayFeedbackType.Playing:
                                                rcx.Continue("Playing", feedback.Info);
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.Paused:
                                                rcx.Continue("Paused");
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.Unpaused:
                                                rcx.Continue("Unpaused");
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.Time:
                                                // Time reports only the current seek position to the
                                                // client.
                                                rcx.Continue("Time", new() { { "seek_position_ms", feedback.SeekPositionMs } });
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.StoppedUser:
                                                rcx.Complete("StoppedUser");
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.EndedNaturally:
                                                rcx.Complete("EndedNaturally");
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.OnToNext:
                                                rcx.Complete("OnToNext");
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.ZoneLost:
                                                rcx.Complete("ZoneLost");
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.MediaError:
                                                rcx.Complete("MediaError");
                                                break;

                                            case Transport.AudioInputPlayFeedbackType.Cleared:
                                                rcx.Complete("Cleared");
                                                break;

                                            default:
                                                throw new InvalidOperationException();
                                        }
                                   });
            }
            else
            {
                rcx.Complete("SessionNotFound");
            }
        }
    }
}
