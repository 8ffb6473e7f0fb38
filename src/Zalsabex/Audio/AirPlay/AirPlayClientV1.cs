using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using Zalsabex.Logging;
using Zalsabex;
using Zalsabex.BitsManagement;

using Base;
using Zalsabex.Audio.Mdns;

using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

using Chaos.NaCl;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
	// Version 1 of the AirPlay protocol
	public class AirPlayClientV1 : IAirPlayClient, IDisposable
	{
		AirPlayDeviceData _device;

		readonly Logger Log = new Logger ("airplay/client", "airplaydebug", AirPlayDebug.Gate);

		volatile bool _isdisposed;
		volatile bool _ended_by_owner;

		// Per-session fields, reassigned for each new session; _lock guards
		// the session swap and teardown.
		readonly object _lock = new object ();

		string _session_id;
		string _session_version;
		string _client_id;
		// The RTSP control session, built on RTSPClientV2
		IRTSPClient _client;

		// Builds the RTSPClientV2 for a new session. Normally a client
		// dialling the device endpoint (_device.EndPoint); tests inject
		// a client over an in-process transport instead.
		readonly Func<IPEndPoint, IRTSPClient> _rtsp_factory;

		// Data is sent here
		AirPlayUdpPorts.Lease _ports;
		Socket _timing_insock => _ports?.Timing;
		Socket _control_insock => _ports?.Control;
		Socket _audio_outsock;

		// Remote control port, for syncing
		int _control_port;
		
		// Remote server port, for audio
		int _server_port;

		bool _connect_ok;

		string _username = "AirTunes";
		string _user_agent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";

		// True while a session is set up; read on the RTSP threads and cleared
		// by Dispose and NewSession
		volatile bool _setup_ok;
		volatile bool _record_ok;

		// Callers of Prepare_44100_16_2 that arrive while setup is running,
		// completed by the single caller that ran the setup
		List<ResultCallback> _prepare_waiters;

		double _volume;

		// For the marker
		bool _marker;

		ushort _rtp_seq;
		uint _rtp_time;
		PeerCloseWatch _close_watch;

		const int BufferLength = 88200;
		public const int FramesPerPacket = 352;

		readonly SessionMetadata _metadata = new SessionMetadata ();

		readonly SyncSchedule _sync;
		int _sync_source_identifier;

		readonly AirPlayAudioSender _sender =
			new AirPlayAudioSender (RandomNumberGenerator.Create (), 1000);

		// A dropped audio packet or a lost retransmission is invisible to
		// the caller: the frame is still consumed and the stream carries
		// on. The streaks report failures per streak instead of per packet.
		readonly FailureStreak _audio_failures = new FailureStreak ();
		readonly FailureStreak _sync_failures = new FailureStreak ();
		readonly FailureStreak _resend_failures = new FailureStreak ();

		// V2 password security
		string _password;
		
		// Authorization header is sent if set
		string _auth_header;
		
		// Pairing keys
		byte[] _pubkey;
		byte[] _privkey;

		AudioPacketEncryptionType _encryption_type;

		// The session id is reassigned by NewSession
		string SessionUri => "rtsp://"+_device.EndPoint.Address?.ToString ()+"/"+_session_id;

		// The name the sender presents in the headers its requests carry;
		// resolved once at construction.
		readonly string _sender_name;

		public AirPlayClientV1 (MdnsDiscovery discovery, AirPlayDeviceData device, string password = null, byte[] pubkey = null, byte[] privkey = null, string coreName = null) : this (device, password, pubkey, privkey, coreName, null)
		{
		}

		/// <summary>
		/// Sleep between checks while a session waits for the
		/// receiver to close the idle RTSP connection.
		/// </summary>
		internal TimeSpan PeerClosePollInterval { get; set; } = PeerCloseWatch.DefaultInterval;

		// rtsp_factory builds the RTSPClientV2 for each session, given
		// the device endpoint. null dials the real endpoint
		// (_device.EndPoint); tests supply a client over an in-process
		// transport.
		internal AirPlayClientV1 (AirPlayDeviceData device, string password, byte[] pubkey, byte[] privkey, string coreName, Func<IPEndPoint, IRTSPClient> rtsp_factory)
		{
			_rtsp_factory = rtsp_factory ?? (ep => new RTSPClientV2 (ep));
			// The sync source identifier is chosen once per client. NewSession does not change it,
			// so it stays the same across reconnects.
			_sync_source_identifier = Random.Shared.Next ();
			_device = device;
			_password = password;
			_pubkey = pubkey;
			_privkey = privkey;
			_sender_name = AirPlayClientV2.SenderName (coreName);
			_sync = new SyncSchedule (BufferLength, FramesPerPacket, Log);

			NewSession ();
		}

		// The session has ended on its own (the receiver closed the
		// connection). The client is disposed and Disconnected is raised
		// once; a client that was already disposed says nothing here.
		void OnDisconnected ()
		{
			lock (_lock)
			{
				// This makes OnDisconnected idempotent: only the first caller disposes and raises
				// the event.
				if (_isdisposed)
					return;
				Dispose ();
			}
			// Raised outside the lock, so a handler that calls back into this client (NewSession,
			// Dispose) cannot deadlock on _lock.
			Disconnected?.Invoke (this as IAirPlayClient);
		}

		public event Action<IAirPlayClient> Disconnected;

		// Watches the control connection for the receiver closing it, and
		// ends the session when that happens.
		void WatchForClose ()
		{
			IRTSPClient client;
			lock (_lock)
			{
				if (_isdisposed)
					return;
				client = _client;
				// Any previous watch is stopped first, so at most one watch exists per client.
				StopWatchingForClose ();
				_close_watch = new PeerCloseWatch (client, PeerClosePollInterval,
					() =>
					{
						Log.WriteInfo ("the receiver closed the connection during the session");
						// The flag is set before Disconnect, so ClosedByReceiver already reads
						// true when the Disconnected event fires.
						_closed_by_receiver = true;
						client.Disconnect ();
					});
			}
		}

		void StopWatchingForClose ()
		{
			var w = _close_watch;
			_close_watch = null;
			w?.Dispose ();
		}

		// Start a new session. To be called by the owning AirPlayClient
		// after a disconnect, when a new connection has to be established.
		public void NewSession ()
		{
			lock (_lock)
			{
				StopWatchingForClose ();
				_client?.Dispose ();

				_audio_outsock?.Close ();

			_control_port = 0;
			_server_port = 0;

			_connect_ok = false;
			_setup_ok = false;
			_record_ok = false;

			_auth_header = null;

			// The control and timing sockets are renewed for each session. Retransmit requests
			// arriving on the control socket go to ev_control_process.
			_ports = AirPlayUdpPorts.Shared.Renew (_ports, _device.HasAddress, ev_control_process);

				_audio_outsock = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				_audio_outsock.Bind (new IPEndPoint (IPAddress.Any, 0));

				// The client is captured, so a callback it fires after
				// a reconnect has superseded it (an in-flight request
				// being torn down) cannot touch the new session.
				var client = _rtsp_factory (_device.EndPoint);
				_client = client;
				client.Disconnected += c =>
					{
						// Only the current client may end the session. A late Disconnected from a
						// superseded client is ignored.
						if (ReferenceEquals (client, _client))
							OnDisconnected ();
					};

				_client_id = Guid.NewGuid ().ToString ("N").Substring (0, 16);

				// Any string unique per session works; the tick count also serves as the ANNOUNCE
				// session id.
				_session_id = DateTime.UtcNow.Ticks.ToString ();
				_session_version = "0";
			}
		}

		public void Disconnect ()
		{
			_ended_by_owner = true;
			_client?.Disconnect ();
		}

		bool Ended => _isdisposed || _ended_by_owner;

		// Set by WatchForClose's handler: the receiver ended the session.
		volatile bool _closed_by_receiver;

		public bool ClosedByReceiver => _closed_by_receiver;

		// Invoked for packets the remote sends to our control port:
		// retransmit requests for audio packets, which are resent here.
		void ev_control_process (byte[] buf, int bytesread)
		{
			Log.WriteDebug ("GOT CONTROL PACKET (bytes=" + bytesread + ")\n" + Eldelin.Utils.ToXxd (buf, 0, bytesread).Trim ());
			_sender.Retransmit.Answer (buf, bytesread, Resend, Log);
		}

		void Resend (byte[] rtp_packet)
		{
			_resend_failures.Send (() => _audio_outsock.SendTo (rtp_packet, new IPEndPoint (_device.EndPoint.Address, _server_port)), Log, "resent audio packets");
		}

		/// <summary>
		/// Client metadata sent with every request.
		/// </summary>
		public string DACPId { get; set; }

		public string ActiveRemote { get; set; }

		public string SessionGroupId { get; set; }

		internal RTSPRequest CreateRequest (string method, string path, bool? quiet = null)
		{
			return AirPlayRequests.Create (method, path,
				quiet ?? !Log.IsDebugEnabled,
				new RequestSender (_client_id, DACPId, ActiveRemote, _user_agent, _sender_name));
		}

		// Submits a pairing step; fails with Canceled once the session
		// has ended
		void PairingRequest (RTSPRequest req, ResultCallback fail, ResultCallback<RTSPResponse> on_response)
		{
			// Once the session has ended, no further pairing step goes out; the chain stops with
			// Canceled.
			if (Ended)
			{
				fail (Status.Canceled);
				return;
			}

			AirPlayRequests.SendPairingStep (_client, Log, req, status => fail (status), on_response);
		}

		// Connect to the receiver, verifying or pairing as the device requires
		public void Connect (ResultCallback cb_result)
		{
			//	The caller demands that the callback returns on the thread
			//	that Connect was invoked from
			var cx = CallingThread.Current;

			// Once OPTIONS has succeeded, a second Connect succeeds at once without any network
			// traffic.
			if (_connect_ok)
			{
				cb_result (Status.Success);
				return;
			}

			Log.WriteTrace ("Connecting to airplay server");
			AirPlayClientV2.ConnectAtEitherAddress (_device, _client, _client.Connect, connect_result =>
			{
				// Disposed mid-connect: the caller still gets exactly one callback, posted to its
				// own thread.
				if (_isdisposed)
				{
					cx.Post (() => cb_result (Status.Canceled));
					return;
				}

				if (connect_result.IsSuccess)
				{
					if (_device.RequiresVerification)
					{
						// Airplay devices can deactivate the verification if a user enters
						// the correct pin. If that invalidates the existing access keys
						// we will retrieve the pin, pair again and try again.

						// start with verify and if that doesn't succeed start pin-based pairing
						if (_pubkey != null && _privkey != null)
						{
							// A stored key pair is tried first. If verification fails for any
							// reason, the code falls back to PIN pairing, which needs the
							// password.
							PairVerify (verify_result =>
							{
								// success
								if (verify_result.IsSuccess)
								{
									GetOptions (opts_result => cx.Post (() => cb_result (opts_result)));
									return;
								}

								// else do pin based pairing
								PinConnect (pin_result =>
								{
									if (pin_result.IsSuccess)
									{
										// success
										GetOptions (opts_result => cx.Post (() => cb_result (opts_result)));
									}
									else
									{
										cx.Post (() => cb_result (pin_result));
									}
								});
							});
						}
						else
						{
							// do pin based pairing
							PinConnect (pin_result =>
							{
								if (pin_result.IsSuccess)
								{
									// success
									GetOptions (opts_result => cx.Post (() => cb_result (opts_result)));
								}
								else
								{
									cx.Post (() => cb_result (pin_result));
								}
							});
						}
					}
					else
					{
						GetOptions (opts_result => cx.Post (() => cb_result (opts_result)));
					}
				}
				else
				{
					Log.WriteWarning ("Failed to connect: {0}", connect_result);

					cx.Post (() => cb_result (connect_result));
				}
			});
		}

		// Configure encryption parameters and characters
		public void AuthSetup(ResultCallback cb_result)
		{
			var req = CreateRequest ("POST", "/auth-setup");

			// Encryption type, then the 32-byte auth-setup public key
			// (placeholder bytes, to be supplied)
			req.Data = new byte[]
			{
				0x01,
				0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
				0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
				0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
				0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
			};
			req.Headers["Content-Type"] = "application/octet-stream";

			_client.Request (req, result => cb_result (result.Status));
		}
	
		// PIN-based pairing session
		public void PinConnect (ResultCallback cb_result)
		{
			// A client built without a stored key pair pairs with a new one
			if (_pubkey == null || _privkey == null)
				Ed25519.KeyPairFromSeed (out _pubkey, out _privkey, RandomNumberGenerator.GetBytes (32));

			PairPinStart (start_result =>
			{
					// pair-setup
					Log.WriteTrace ("pair-setup");

				PairSetupPin (setup_result =>
					{
						if (setup_result.IsSuccess)
						{
							Log.WriteTrace ("pair-setup success");

							PairVerify (verify_result =>
							{
								cb_result (verify_result);
							});
						}
						else
						{
							cb_result (AirPlayStatus.PinSetupFailure (setup_result.Status));
							
							Log.WriteTrace ("pair-setup fail");
						}
					});
			});		
		}

		public void GetOptions(ResultCallback cb_result)
		{
			Log.WriteTrace ("Requesting OPTIONS");
			
			Options (methods =>
			{
				var evaluated = OptionsReply.Evaluate (methods, Log);
				// Connect counts as done only when OPTIONS evaluates as success.
				if (evaluated.IsSuccess)
					_connect_ok = true;
				cb_result (evaluated);
			});
		}

		RTSPRequest MetadataRequest ()
		{
			return CreateRequest ("SET_PARAMETER", SessionUri);
		}

		public bool UpdateMetadata (string title, string artist, string album)
		{
			// Metadata is stamped one buffer (88200 frames) behind the current RTP time, matching
			// audio that is still queued. The subtraction wraps modulo 2^32, so early or wrapped
			// timestamps stay valid.
			return _record_ok && _metadata.SendText (_client, MetadataRequest, _rtp_time - (uint) BufferLength, title, artist, album, Log);
		}

		public void UpdateImage (ByteBuffer imagebytes)
		{
			// Send only if we're recording. Otherwise the queue might backup
			if (_record_ok)
				_metadata.SendArtwork (_client, MetadataRequest, _rtp_time - (uint) BufferLength, imagebytes, Log);
		}

		public bool UpdatePosition (int? length, int? seek)
		{
			return _record_ok && _metadata.SendProgress (_client, MetadataRequest, _rtp_time - (uint) BufferLength, length, seek, Log);
		}

		// This method sends a RTSP FLUSH message to reset the airplay server state for a new song.
		public void Flush (ResultCallback cb_result)
		{
			if (_isdisposed)
			{
				// A disposed client has nothing to flush, so Flush succeeds and sends nothing.
				cb_result (Status.Success);
				return;
			}

			var req = CreateRequest ("FLUSH", SessionUri);

			var rtp_info = string.Format ("seq={0};rtptime={1}", _rtp_seq, _rtp_time);

			req.Headers ["RTP-Info"] = rtp_info;

			// The specification states that the marker bit is to be set on next packet to be sent

			Log.WriteTrace ("Sending FLUSH");

			_client.Request (req, result => 
			{
				if (result.IsSuccess)
				{
					if (result.Value.Status == 200)
					{
						Log.WriteTrace ("FLUSH was successful");

						// The marker and the sync restart are set only after the receiver confirms
						// the flush with a 200.
						_marker = true;
						_sync.Restart ();

						cb_result (Status.Success);
					}
					else
					{
						Log.WriteWarning ("FLUSH failed: {0} {1}", result.Value.Status, result.Value.StatusText);
						
						cb_result (Status.UnexpectedError);
					}
				}
				else
				{
					Log.WriteWarning ("FLUSH failed: {0}", result);
					
					cb_result (result);
				}
			});	
		}

		// This method issues the RTSP TEARDOWN message to the airplay server
		public void Teardown (ResultCallback cb_result)
		{
			// The owner initiates the teardown, so it is no reason to report
			// this session's own ending.
			_ended_by_owner = true;

			SendTeardown (cb_result);
		}

		void SendTeardown (ResultCallback cb_result)
		{
			var req = CreateRequest ("TEARDOWN", SessionUri);

			Log.WriteTrace ("Sending TEARDOWN");

			StopWatchingForClose ();
			// Flags are cleared before the reply arrives, so writers stop treating the session as
			// live right away.
			_record_ok = _setup_ok = false;

			_client.Request (req, result =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Status == 200)
					{
                        Log.WriteTrace("TEARDOWN was successful");

                        cb_result(Status.Success);
                    }
					else
					{
                        Log.WriteTrace("TEARDOWN failed: {0} {1}", result.Value.Status,
                            result.Value.StatusText);

                        cb_result(Status.UnexpectedError);
                    }
                }
				else
				{
                    Log.WriteTrace("TEARDOWN failed: {0}", result);

                    cb_result(result);
                }
            });
		}

		internal RTSPRequest CreateSetVolumeRequest (double db)
		{
			var req = CreateRequest ("SET_PARAMETER", SessionUri);

			req.Headers["Content-Type"] = "text/parameters";
			req.StringData = AirPlayParameters.Volume (db);

			return req;
		}

		void _SetVolume (double db, ResultCallback cb_result)
		{
			var req = CreateSetVolumeRequest (db);

			Log.WriteTrace ("Sending SET_PARAMETER {0}", req.StringData);

			_client.Request (req, result => 
			{
				cb_result (result);
			});
		}

		public void SetVolume (double db, ResultCallback cb_result)
		{
			// On success, store it and indicate the volume was set.
			// Storage is in our stream definition
			_volume = db;

			// We also issue a command to the airplay server as soon as we
			// are in the recording state.
			if (_record_ok)
				_SetVolume (db, cb_result);
			else
				cb_result (Status.Success);
		}

		void Setup (ResultCallback cb_result)
		{
			// The local ports are read at entry, so a client disconnected
			// before this point fails the call rather than throwing.
			if (_isdisposed || !AirPlayUdpPorts.TryGetLocalPort (_control_insock, out var control_port) ||
				!AirPlayUdpPorts.TryGetLocalPort (_timing_insock, out var timing_port))
			{
				Log.WriteTrace ("SETUP aborted: client disconnected before setup completed");
				cb_result (Status.NetworkError);
				return;
			}

			var req = CreateRequest ("SETUP", SessionUri);

			var transport = string.Format (
				"RTP/AVP/UDP;unicast;interleaved=0-1;mode=record;control_port={0};timing_port={1}",
				control_port, timing_port
			);

			req.Headers ["Transport"] = transport;
			
			Log.WriteTrace ("Sending SETUP");
			
			_client.Request (req, result => 
			{
				if (result.IsSuccess)
				{
					if (result.Value.Status == 200)
					{
						// This is really anticlimatic. We are expecting
						// a port number that will be our destination for
						// audio packets.
						if (result.Value.Headers.TryGetValue ("Transport", out var trHeader))
						{
							// This is a broken state
							if (!AirPlayClientV2.TryParseTransportPorts (trHeader, out var dataPort, out var controlPort, out _))
							{
								Log.WriteWarning ("SETUP failed. Couldn't extract port information from Transport header '{0}'", trHeader);
								cb_result (Status.InvalidRemoteData);
							}
							else
							{
								Log.WriteTrace ("SETUP was successful");
							
								// The receiver's control port is the destination for sync packets,
								// and the data port is the destination for audio and resends.
								_control_port = controlPort;
								_server_port = dataPort;
		                        cb_result (Status.Success);
							}
						}
						else
						{
							Log.WriteWarning ("SETUP failed: missing Transport header");
							
							cb_result (Status.InvalidRemoteData);
						}
					}
					else
					{
						var mapped = AirPlayClientV2.RtspStatus (result.Value.Status);
						Log.WriteWarning ("SETUP failed: {0} {1}, reported as {2}", result.Value.Status,
							result.Value.StatusText, mapped);
						
						cb_result (mapped);
					}
				}
				else
				{
					Log.WriteWarning ("SETUP failed: {0}", result);

					cb_result (result);
				}
			});
		}

		// Is the session ready for Record and WriteFrames
		public bool IsPrepared => _setup_ok && !_isdisposed;

		// Is the session recording
		public bool IsRecording => _record_ok && !_isdisposed;

		public void Prepare_44100_16_2(ResultCallback cb_result)
		{
			// Exactly one prepare runs per session; a caller that arrives
			// while one is in flight waits for its result instead of
			// duplicating the whole SETUP/ANNOUNCE exchange.
			lock (_lock)
			{
				// A non-null list means a prepare is in flight. The list is cleared only when that
				// prepare completes.
				if (_prepare_waiters != null)
				{
					_prepare_waiters.Add (cb_result);
					return;
				}
				_prepare_waiters = new List<ResultCallback> { cb_result };
			}
			PrepareOnce (res =>
			{
				List<ResultCallback> waiters;
				lock (_lock)
				{
					waiters = _prepare_waiters;
					_prepare_waiters = null;
				}
				// All waiters, including the first caller, receive the same result exactly once.
				foreach (var w in waiters ?? new List<ResultCallback> ())
					w (res);
			});
		}

		void PrepareOnce (ResultCallback cb_result)
		{
			// Prepared once per session; NewSession clears this flag.
			if (_setup_ok)
			{
				cb_result (Status.Success);
				return;
			}

			// A connection the receiver closed needs a new session and a
			// reconnect before setup can run on it.
			if (_client.PeerClosed)
			{
				Log.WriteDebug ("the receiver closed the idle connection, reconnecting");
				lock (_lock)
				{
					// Checked under the lock, so an owner that ended the session meanwhile is not
					// given a fresh session.
					if (Ended)
					{
						cb_result (Status.Canceled);
						return;
					}
					NewSession ();
				}
				Connect (result =>
				{
					if (result.IsSuccess)
						PrepareConnected (cb_result);
					else
						cb_result (result);
				});
				return;
			}

			PrepareConnected (cb_result);
		}

		// Setup proper, against a connection known not to be closed
		void PrepareConnected (ResultCallback cb_result)
		{
			if (Ended)
			{
				cb_result (Status.Canceled);
				return;
			}

			if (_device.RequiresAuthSetup)
			{
				AuthSetup (res => 
				{
					if (Ended)
					{
						cb_result (Status.Canceled);
					}
					else
					{
						if (res.IsSuccess)
						{
							Announce (announce_result =>
							{
								if (Ended)
								{
									cb_result (Status.Canceled);
								}
								else
								{						
									if (announce_result.IsSuccess)
									{
										Setup (setup_result =>
										{
											// Setup may have raced with the session ending;
											// the late result must not send a request over
											// the new client
											if (Ended)
											{
												cb_result (Status.Canceled);
											}
											else
											{
												if (setup_result.IsSuccess)
												{
													Record (record_result =>
													{
														if (Ended)
														{
															cb_result (Status.Canceled);
														}
														else if (record_result.IsSuccess)
														{
															// Set only after RECORD and the follow-up volume
															// request both succeed, and only if the session has
															// not ended meanwhile.
															_setup_ok = true;
															cb_result (Status.Success);
														}
														else
														{
															// A session left half set up is torn down before the
															// failure is reported. The teardown's own result is
															// ignored.
															SendTeardown (_ => cb_result (record_result));
														}
													});
												}
												else
												{
													SendTeardown (_ => cb_result (setup_result));
												}
											}
										});
									}
									else
									{
										cb_result (announce_result);
									}
								}
							});
						}
						else
						{
							cb_result (res.Status);
						}
					}
				});
			}
			else
			{
				// Server will assume /auth-setup if needed
				Announce (announce_result =>
				{
					if (Ended)
					{
						cb_result (Status.Canceled);
					}
					else
					{						
						if (announce_result.IsSuccess)
						{
							Setup (setup_result =>
							{
								// Setup may have raced with the session ending;
								// the late result must not send a request over
								// the new client
								if (Ended)
								{
									cb_result (Status.Canceled);
								}
								else
								{
									if (setup_result.IsSuccess)
									{
										Record (record_result =>
										{
											if (Ended)
											{
												cb_result (Status.Canceled);
											}
											else if (record_result.IsSuccess)
											{
												_setup_ok = true;
												cb_result (Status.Success);
											}
											else
											{
												SendTeardown (_ => cb_result (record_result));
											}
										});
									}
									else
									{
										SendTeardown (_ => cb_result (setup_result));
									}
								}
							});
						}
						else
						{
							cb_result (announce_result);
						}
					}
				});
			}
		}
		
		// Request RTSP announce with our session info
		void Announce (ResultCallback cb_result)
		{
			// The local address goes into the body; without it the body
			// cannot be built
			var local = _client.LocalEndPoint;
			// A disconnected client has no local endpoint, and the SDP body needs the local
			// address.
			if (_isdisposed || local == null)
			{
				Log.WriteTrace ("ANNOUNCE aborted: client disconnected before setup completed");
				cb_result (Status.NetworkError);
				return;
			}

			var req = CreateRequest ("ANNOUNCE", SessionUri);

			req.Headers ["Content-Type"] = "application/sdp";
			
			req.StringData = AirPlayAudioSender.AnnounceBody (_username, _session_id, _session_version, local.Address, _device.EndPoint.Address, _encryption_type == AudioPacketEncryptionType.AES);
			
			Log.WriteTrace ("Sending ANNOUNCE");
			Log.WriteDebug ("\n" + req.StringData.Trim ());
			
			_client.Request (req, result => 
			{
				if (result.IsSuccess)
				{
					if (result.Value.Status == 200)
					{
						Log.WriteTrace ("ANNOUNCE Succeeded");

						cb_result (Status.Success);
					}
					else
					{
						Log.WriteWarning ("ANNOUNCE failed: {0} {1}", result.Value.Status, result.Value.StatusText);
						
						// A 403 to the ANNOUNCE is a receiver refusing the
						// AirPlay 1 protocol; it is reported apart from an
						// unexpected error.
						cb_result (result.Value.Status == 403 ? AirPlayStatus.RefusesAirPlay1 : Status.UnexpectedError);
					}
				}
				else
				{
					Log.WriteWarning ("ANNOUNCE failed: {0}", result);

					cb_result (result);
				}
			});
		}

		// The next packet carries the first sync
		public void SetFirstSync ()
		{
			_sync.FirstSyncNext ();
		}

		// Takes interleaved 16-bit stereo sample frames
		public void WriteFrames (byte[] buf)
		{
			// One frame is 4 bytes: two 16-bit channels. Any trailing bytes that do not make up a
			// whole frame are not counted.
			int frames = buf.Length / 4;
			byte[] sync_packet = null;
			byte[] rtp_packet = null;

			lock (_lock)
			{
				if (_isdisposed)
					throw new ObjectDisposedException ("AirPlayClient");

				// The clock is read inside the lock so the capture time
				// stamped into the packet and the clock the sync bookkeeping
				// fires on cannot ever disagree
				var now = DateTime.UtcNow;

				// The sync check runs before the packet is built, and the post-packet check may
				// replace its result. At most one sync packet goes out per audio packet.
				sync_packet = _sync.BeforePacket (_rtp_time, now);

				// The marker advertises that the first data is fresh audio.
				rtp_packet = _sender.Packet (_marker, _rtp_seq, _rtp_time, _sync_source_identifier, _encryption_type, null, buf);

				var bundled = _sync.AfterPacket (_rtp_time, now);
				if (bundled != null)
					sync_packet = bundled;

				// The marker applies only to the first packet after RECORD or FLUSH.
				_marker = false;

				// The sequence number wraps at 65536 and the RTP time wraps modulo 2^32, as the
				// RTP fields require.
				_rtp_seq++;
				// Time advances by frames, not bytes. A 1408-byte buffer is 352 frames.
				_rtp_time += (uint) frames;
			}
			
			// Sends happen outside the lock, so a slow socket does not hold up the session swap or
			// Dispose.
			if (sync_packet != null)
				_sync_failures.Send (() =>
				{
					_control_insock.SendTo (sync_packet, new IPEndPoint (_device.EndPoint.Address, _control_port));
					Log.WriteDebug ("Sent sync packet\n{0}", Eldelin.Utils.ToXxd (sync_packet, 0, sync_packet.Length));
				}, Log, "sync packets");

			// Datagram audio: frame consumption does not depend on the network
			_audio_failures.Send (() => _audio_outsock.SendTo (rtp_packet, new IPEndPoint (_device.EndPoint.Address, _server_port)), Log, "rtp audio packets");
		}

		// Send the record command, start actual playing.
		public void Record (ResultCallback cb_result)
		{
			lock (_lock)
			{
				// Randomize the initial RTP seq and time numbers
				_rtp_seq = (ushort) Random.Shared.Next (65536);
				_rtp_time = (uint) Random.Shared.Next ();

				_marker = true;

				// A session restarted after teardown times its sync
				// events afresh
				_sync.Restart ();

				// A retransmit request cannot reach back past this session's
				// own starting point
				_sender.Retransmit.Clear ();
			}

			var req = CreateRequest ("RECORD", SessionUri);

			var rtp_info = string.Format ("seq={0};rtptime={1}", _rtp_seq, _rtp_time);

			req.Headers ["RTP-Info"] = rtp_info;

			// Don't play the announce packets.
			req.Headers ["Range"] = "npt=0-";
			
			Log.WriteTrace ("Sending RECORD");
			
			Log.WriteDebug ("RTP-Info: seq={0};rtptime={1}", _rtp_seq, _rtp_time);
			Log.WriteDebug ("Range: npt=0-");

			_client.Request (req, result => 
			{
				if (result.IsSuccess)
				{
					if (result.Value.Status == 200)
					{
						// Ended between the request and its reply
						if (Ended)
						{
							cb_result (Status.Canceled);
							return;
						}

						Log.WriteTrace ("Record Succeeded");

						_record_ok = true;

						// The connection is now idle until volume or teardown:
						// watch for the receiver closing it
						WatchForClose ();

						Log.WriteDebug ("receiver reports Audio-Latency: {0}", AirPlayProtocol.ReportedAudioLatency (result.Value.Headers));

						// Send the volume information to the client. The client
						// prefers to get the volume command AFTER the RECORD was issued.
						//
						// If the client gets the volume first, it will not display the
						// album artwork and will not display the song information
						_SetVolume (_volume, cb_result);
					}
					else
					{
						var mapped = AirPlayClientV2.RtspStatus (result.Value.Status);
						Log.WriteWarning ("RECORD failed: {0} {1}, reported as {2}", result.Value.Status,
							result.Value.StatusText, mapped);

						cb_result (mapped);
					}
				}
				else
				{
					Log.WriteWarning ("RECORD failed: {0}", result);

					cb_result (result);
				}
			});
		}

		/// <summary>
		/// 1st step of pin-based pairing; nothing needs to be sent.
		/// </summary>
		public void PairPinStart (ResultCallback cb_result)
		{
			cb_result (Status.Success);
		}

		// 2nd RTSP request of pin-based pairing
		void PairSetupPin (ResultCallback cb_result)
		{
			var req = CreateRequest ("POST", "/pair-setup-pin");

			var dict = new Dictionary<string, object>
			{ 
				{ "method", "pin" },
				{ "user", "I1Y67NO1F5VFAVPG" }
			};		

			var bplist = new BinaryPlist (dict).ToArray ();
			
			if (_password == null)
            {
				// Without a password no request is sent at all, and pairing fails as Unauthorized.
				cb_result (Status.Unauthorized);
				return;
			}

			var password = Encoding.ASCII.GetBytes (_password);
			var clientid = Encoding.ASCII.GetBytes ("I1Y67NO1F5VFAVPG");
			
			// Request with dict above
			req.Data = bplist;
			req.Headers ["Content-Type"] = "application/x-apple-binary-plist";
			
			// The rest of the authentication steps are managed as a part of this
			// request
			PairingRequest(req, cb_result, result1 =>
			{
				if (result1.IsSuccess)
				{
					if (result1.Value.Status == 200)
					{
						if (!BinaryPlist.TryParseBinary (result1.Value.Data, out var parsedRepsonse))
						{
							cb_result (Status.InvalidRemoteData);
							return;
						}
						
						// The receiver's first reply must carry "pk" and "salt". The SRP proof and
						// session key are derived from them, the client id and the password.
						var SRPClient = new SRP6ClientSessionV1 (clientid, password, parsedRepsonse ["pk"], parsedRepsonse ["salt"]);

                        dict = new Dictionary<string, object>
                               {
                                   { "pk", SRPClient.ClientPK },
                                   { "proof", SRPClient.ClientProof }
                        };
						
						// -----------------
						
						bplist = new BinaryPlist (dict).ToArray ();
						
						req = CreateRequest ("POST", "/pair-setup-pin");
							
						// Request with dict above
						req.Data = bplist;
						req.Headers ["Content-Type"] = "application/x-apple-binary-plist";
						
						PairingRequest (req, cb_result, (result2) => 
						{
							if (result2.IsSuccess)
							{
								if (result2.Value.Status == 200)
								{
									if (!BinaryPlist.TryParseBinary (result2.Value.Data, out var parsedRepsonse2))
									{
										cb_result (Status.InvalidRemoteData);
										return;
									}
										
									{
										// -- encrypt pubkey here
										
										var salt = Encoding.ASCII.GetBytes ("Pair-Setup-AES-Key");
										var combined = new byte [salt.Length + SRPClient.SessionKey.Length];
										Buffer.BlockCopy (salt, 0, combined, 0, salt.Length);
										Buffer.BlockCopy (SRPClient.SessionKey, 0, combined, salt.Length, SRPClient.SessionKey.Length);
								
										// The AES key is the first 16 bytes of SHA-512 over the
										// label followed by the SRP session key. The IV below is
										// derived the same way from the second label.
										var sha = SHA512.HashData (combined);
										var key = new byte [16];
										Buffer.BlockCopy (sha, 0, key, 0, 16);
										
										var salt2 = Encoding.ASCII.GetBytes ("Pair-Setup-AES-IV");

										var combined2 = new byte [salt2.Length + SRPClient.SessionKey.Length];
										Buffer.BlockCopy (salt2, 0, combined2, 0, salt2.Length);
										Buffer.BlockCopy (SRPClient.SessionKey, 0, combined2, salt2.Length, SRPClient.SessionKey.Length);
								
										var sha2 = SHA512.HashData (combined2);
										var iv = new byte [16];
										Buffer.BlockCopy (sha2, 0, iv, 0, 16);
										
										// The IV is the first 16 bytes of the hash with its last
										// byte incremented by one. A byte of 0xFF wraps to 0x00
										// with no carry into the byte before it. The receiver has
										// to derive the same IV, so this step cannot be dropped.
										iv[iv.Length - 1]++;

										var aes256 = new GcmBlockCipher (new AesEngine ());
										
										var aesparam = new AeadParameters (new KeyParameter (key), 128, iv);
										aes256.Init (true, aesparam);
										
										var encrypted_pubkey_in = new byte [32];
										Buffer.BlockCopy (_pubkey, 0, encrypted_pubkey_in, 0, 32);					
										// For 32 input bytes and a 128-bit tag, the output is 32 +
										// 16 = 48 bytes: the ciphertext followed by the tag.
										var encrypted_pubkey_out = new byte [aes256.GetOutputSize (encrypted_pubkey_in.Length)];
										
										var len = aes256.ProcessBytes (encrypted_pubkey_in, 0, encrypted_pubkey_in.Length, encrypted_pubkey_out, 0);
										aes256.DoFinal (encrypted_pubkey_out, len);
										
										// -- end encrypt pubkey
										
										var pubkey2 = new byte [32];
										Buffer.BlockCopy (encrypted_pubkey_out, 0, pubkey2, 0, 32);

										// The bytes after what ProcessBytes returned are the ones
										// DoFinal wrote, which end with the GCM tag sent as
										// authTag.
										var gcm = new byte [encrypted_pubkey_out.Length - len];
										Buffer.BlockCopy (encrypted_pubkey_out, len, gcm, 0, gcm.Length);
										
										dict = new Dictionary<string, object>
											   {
													{ "epk", pubkey2 },
													{ "authTag", gcm }
										};
											
										bplist = new BinaryPlist (dict).ToArray ();
										
										req= CreateRequest ("POST", "/pair-setup-pin");
										
										// Request with dict above
										req.Data = bplist;
										req.Headers ["Content-Type"] = "application/x-apple-binary-plist";
										
										PairingRequest (req, cb_result, (result3) => 
										{
											if (result3.IsSuccess)
											{
												if (result3.Value.Status == 200)
												{
													Log.WriteDebug ("pair-setup-pin finished");
													
													cb_result (result3);
												}
												else
												{
													cb_result (AirPlayStatus.OfPairingReply (result3.Value.Status));
												}
											}
											else
											{
												cb_result (result3);
											}
										});
									}
								}
								else
								{
									cb_result (AirPlayStatus.OfPinProof (AirPlayStatus.OfPairingReply (result2.Value.Status)));
								}
							}
							else
							{
								cb_result (result2);
							}
						});
					}
					else
					{
						cb_result (AirPlayStatus.OfPairingReply (result1.Value.Status));
					}
				}
				else
				{
					cb_result (result1);
				}
			});
		}
		
		// Pair-verify message is used when device has already paired, but the pairing data is lost
		// Using Pair-verify fixes the problem without user having to enter the pin
		void PairVerify (ResultCallback cb_result)
        {
            // A fresh ephemeral key per verify, so each verify yields a different shared secret.
            // The stored _pubkey/_privkey pair is used only for signing and identity.
            var privkey = new byte[32];
            RandomNumberGenerator.Create ().GetBytes (privkey);

            var pubkey = MontgomeryCurve25519.GetPublicKey (privkey);

            // 4 header bytes (the first set to 1, the rest zero), then the new ephemeral public
            // key, then the stored pairing public key. With 32-byte keys this is 68 bytes.
            var m = new byte[4 + pubkey.Length + _pubkey.Length];
            m[0] = 1;

            Buffer.BlockCopy (pubkey, 0, m, 4, pubkey.Length);
            Buffer.BlockCopy (_pubkey, 0, m, 4 + pubkey.Length, _pubkey.Length);

            var req = CreateRequest ("POST", "/pair-verify");
            req.Data = m;
            req.Headers["Content-Type"] = "application/octet-stream";

            PairingRequest (req, cb_result, result1 => 
            {
                if (result1.IsSuccess)
                {
                    if (result1.Value.Status == 200)
                    {
                        // The reply must hold the receiver's 32-byte public key plus at least 64
                        // encrypted bytes. Anything shorter is rejected before any slicing.
                        if (result1.Value.Data == null || result1.Value.Data.Length < 96)
                        {
							cb_result (Status.InvalidRemoteData);
                            return;
                        }
                        
						var outPub = result1.Value.Data;
                        var srvPub = new byte[32];		// First 32 bytes are the receiver's public key, the rest is encrypted
						Buffer.BlockCopy (outPub, 0, srvPub, 0, 32);

                        var sharedSec = MontgomeryCurve25519.KeyExchange (srvPub, privkey);
                        
                        var salt = Encoding.ASCII.GetBytes ("Pair-Verify-AES-Key");
                        var combined = new byte[salt.Length + sharedSec.Length];
                        Buffer.BlockCopy (salt, 0, combined, 0, salt.Length);
                        Buffer.BlockCopy (sharedSec, 0, combined, salt.Length, sharedSec.Length);
                        var sha = SHA512.HashData (combined);
                        var key = new byte[16];
                        Buffer.BlockCopy (sha, 0, key, 0, 16);

                        var salt2 = Encoding.ASCII.GetBytes ("Pair-Verify-AES-IV");
                        var combined2 = new byte[salt2.Length + sharedSec.Length];
                        Buffer.BlockCopy (salt2, 0, combined2, 0, salt2.Length);
                        Buffer.BlockCopy (sharedSec, 0, combined2, salt2.Length, sharedSec.Length);
                        var sha2 = SHA512.HashData (combined2);
                        var iv = new byte[16];
                        Buffer.BlockCopy (sha2, 0, iv, 0, 16);

						// Our public key followed by the receiver's, signed
						// with the pairing key
						var signature = Ed25519.Sign (pubkey.Concat (srvPub).ToArray (), _privkey);

                        var aes = CipherUtilities.GetCipher ("AES/CTR/NoPadding");
                        
						var param = new ParametersWithIV (ParameterUtilities.CreateKeyParameter ("AES", key), iv);
                        aes.Init (true, param);

						// The receiver's encrypted data advances the key
						// stream; the signature is encrypted after it
						var encrypted = new byte[outPub.Length - 32 + signature.Length];
						var l = aes.ProcessBytes (outPub, 32, outPub.Length - 32, encrypted, 0);
						aes.ProcessBytes (signature, 0, signature.Length, encrypted, l);
						aes.DoFinal ();

						// 4 leading bytes left at zero, then the 64-byte encrypted signature: 68
						// bytes in all.
						var m2 = new byte[signature.Length + 4];
						Buffer.BlockCopy (encrypted, 64, m2, 4, 64);
						
                        req = CreateRequest ("POST", "/pair-verify");
                        req.Data = m2;
						req.Headers["Content-Type"] = "application/octet-stream";
						
						PairingRequest (req, cb_result, result2 => 
						{
							if (result2.IsSuccess)
							{
								if (result2.Value.Status == 200)
								{
									cb_result (result2);
								}
								else
								{
									cb_result (new Result (Status.Unauthorized));
								}
							}
							else
							{
								cb_result (result2);
							}
						});
                    }
                    else
                    {
                        cb_result (new Result (Status.Unauthorized));
                    }
                }
                else
                {
                    cb_result (result1);
                }
				});
        }
		
		void Options (ResultCallback<IList<string>> cb_result)
		{
			Log.WriteInfo ("REQUESTING OPTIONS *");

			_client.Request (OptionsReply.Prepare (CreateRequest ("OPTIONS", "*"), _auth_header),
				result =>
				{
					// A connection error, passed through as itself, like
					// every other failure in this client; the methods are
					// classified below
					if (result.IsFailure)
					{
						cb_result (new Result<IList<string>> (result));
						return;
					}

					// This is checked before the methods are classified, so the ANNOUNCE that
					// follows advertises encryption when the receiver asks for it.
					if (OptionsReply.AsksForEncryptedAudio (result.Value))
						_encryption_type = AudioPacketEncryptionType.AES;

					var methods = OptionsReply.Methods (result.Value);
					if (methods != null)
					{
						cb_result (new Result<IList<string>> (methods));
						return;
					}

					// A 403 without a method list means the receiver refuses this protocol, which
					// is reported apart from other errors.
					if (result.Value.Status == 403)
					{
						cb_result (new Result<IList<string>> (AirPlayStatus.RefusesAirPlay1));
						return;
					}

					// Any status other than 401 without methods cannot be recovered from by
					// authenticating.
					if (result.Value.Status != 401)
					{
						cb_result (new Result<IList<string>> (Status.InvalidRemoteData));
						return;
					}
					// A digest is tried only once. If a header was already sent, or there is no
					// password, a second 401 ends the attempt rather than looping.
					if (_auth_header != null || _password == null)
					{
						cb_result (new Result<IList<string>> (Status.Unauthorized));
						return;
					}

					_auth_header = OptionsReply.DigestFor (result.Value, _password, false);
					// One retry of OPTIONS, now carrying the digest header.
					if (_auth_header != null)
						Options (cb_result);
					else
						cb_result (new Result<IList<string>> (Status.InvalidRemoteData));
				});
		}
        
		public void Dispose ()
		{
			lock (_lock)
			{
				// Dispose is idempotent; the second and later calls do nothing.
				if (_isdisposed)
					return;

				_isdisposed = true;
				_record_ok = _setup_ok = false;

				StopWatchingForClose ();

				// Best-effort
				try { _client.Dispose (); }
				catch {}

				try { _ports?.Dispose (); } catch {}

				try { _audio_outsock.Close (); } catch {}

				_sender.Dispose ();
			}
		}
		
		public void Feedback(ResultCallback cb_result)
		{
			cb_result (Status.Success);
		}

		/// <summary>
		/// The session is kept alive every 20 seconds.
		/// </summary>
		public TimeSpan KeepAliveInterval => TimeSpan.FromSeconds (20);

		public event Action<string> Paired
        {
            add
            {
            }
            remove
            {
            }
        }

		public event Action<string> RemoteControl
		{
			add
			{
			}
			remove
			{
			}
		}
	}
}
