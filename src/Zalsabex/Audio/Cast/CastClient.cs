#nullable enable

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Google.Protobuf;
using Zalsabex.Audio.Cast.Protobuf;
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;

namespace Zalsabex.Audio.Cast
{
	public class CastClient : IDisposable
	{
	    public CastClient( CastDeviceData deviceData )
            : this( deviceData, System.TimeProvider.System, AppEnvironment.IsDevEnvironment )
	    {
	    }

	    internal CastClient( CastDeviceData deviceData, System.TimeProvider time, bool isDevEnvironment )
	    {
		    _time = time;
		    _isDevEnvironment = isDevEnvironment;
		    _logger = new Logger( null, "castdebug", Zalsabex.BitsManagement.Bits.Gate( new[] { "zalsabex.broker.transport.cast_debug" } ), new[] { "cast/client", deviceData.DeviceId }, null, false );

		    _namespaceListeners = [];
		    _requestListeners = [];

		    _lastActivity = _lastPingTime = _time.GetUtcNow().UtcDateTime;
		    _isDisconnected = false;
	    }

	    // Readies the app for communication. This involves launching the Zalsabex Cast app
	    // on the device if it isn't already running and loading our JS script. callback
	    // is called with the result.
	    // A launch already in progress is joined: callers wait for the single in-flight
	    // launch instead of starting more (ZALSABEX-11045 M3).
	    public void ReadyApplication( string localScriptUrl, ResultCallback cb_result )
	    {
		    _callingThread.Post( () =>
		    {
			    bool unavailable = false;
			    lock( _lock )
			    {
				    if( _isDisposed || _isDisconnected )
				    {
					    unavailable = true;
				    }
				    // If we have an existing connection with a valid CalriRioSender and confirmed Application ID, we can just use it
				    else if( !CalriRioReady )
				    {
					    _readyWaiters.Add( cb_result );
					    if( _readyWaiters.Count == 1 )
					    {
						    // We need to establish a new connection, launch the application, load the script and get the device capabilities
						    var generation = ++_launchGeneration;
						    ArmLaunchWatchdog( generation );
						    StartZalsabexCastApp( generation, () =>
						    {
							    CastCalriRiolicationChannel? channel;
							    lock( _lock )
							    {
								    if( generation != _launchGeneration ) return; // abandoned by the watchdog
								    channel = _zalsabexChannel;
							    }
							    if( channel == null )
							    {
								    _CompleteReadyWaiters( generation, new Result( Status.NetworkError, "Unable to launch Zalsabex on Chromecast device" ) );
								    return;
							    }

							    ArmLaunchWatchdog( generation );
							    channel.RequestScript( localScriptUrl, ( bool success ) =>
							    {
								    lock( _lock )
								    {
									    if( generation != _launchGeneration ) return;
								    }
								    if ( !success )
								    {
									    _CompleteReadyWaiters( generation, new Result( Status.NetworkError, "Unable to load script " + localScriptUrl ) );
									    return;
								    }

								    ArmLaunchWatchdog( generation );
								    channel.RequestDeviceCapabilities( ( CastCalriRiolicationChannel.DeviceCapabilities? capabilities ) =>
								    {
									    _CompleteReadyWaiters( generation, new Result( Status.Success ) );
								    } );
							    } );
						    } );
					    }
				    }
				    else
				    {
					    _logger.WriteDebug( "Application running and device capabilities already available. No need to launch application." );
					    _callingThread.Post( () => cb_result.Invoke( new Result( Status.Success ) ) );
				    }
			    }

			    if( unavailable ) cb_result.Invoke( new Result( Status.InvalidOperation, "Cannot ready application on a disposed or disconnected CastClient" ) );
			}, null );
		}

		// Completes all ready waiters of a launch generation. A superseded or abandoned
		// generation is ignored, so a late success can never overwrite a watchdog failure.
		void _CompleteReadyWaiters( int generation, Result result )
		{
			ResultCallback[] waiters;
			lock( _lock )
			{
				if( generation != _launchGeneration ) return;
				waiters = _readyWaiters.ToArray();
				_readyWaiters.Clear();
			}
			foreach( var waiter in waiters ) waiter( result );
		}

		void _FailAllReadyWaiters( Result result )
		{
			ResultCallback[] waiters;
			lock( _lock )
			{
				waiters = _readyWaiters.ToArray();
				_readyWaiters.Clear();
			}
			foreach( var waiter in waiters ) waiter( result );
		}

		// Arms a watchdog on the launch chain. Bumping the token supersedes earlier
		// watchdogs, so the timeout tracks the newest step of the chain instead of firing
		// on a stale launch.
		void ArmLaunchWatchdog( int generation )
		{
			int token;
			lock( _lock ) token = ++_launchWatchdogToken;

			_callingThread.AddOneShotTimer( _time, System.TimeSpan.FromMilliseconds( LaunchWatchdogMs ), () => OnLaunchWatchdog( generation, token ) );
		}

		void OnLaunchWatchdog( int generation, int token )
		{
			ResultCallback[]? waiters = null;
			lock( _lock )
			{
				if( token != _launchWatchdogToken ) return; // a newer step re-armed the watchdog
				if( generation == _launchGeneration && _readyWaiters.Count > 0 )
				{
					_logger.WriteWarning( "LAUNCH watchdog: device did not answer the launch within {0}ms; abandoning it so the next play can launch again.", LaunchWatchdogMs );
					waiters = _readyWaiters.ToArray();
					_readyWaiters.Clear();
					_launchGeneration++; // abandon the dead launch; a late success is ignored
				}
			}
			if( waiters != null ) foreach( var waiter in waiters ) waiter( new Result( Status.NetworkError, "Cast receiver did not answer the launch request" ) );
		}

		// Sets the now-playing metadata; pushed to a stream that is already live, otherwise
		// carried by the next LOAD (ZALSABEX-11045 H16).
		public void UpdateNowPlaying( CastMediaChannel.MediaMetadata? metadata )
		{
			var metadataJson = metadata?.ToJson().ToOneLine();
			lock( _lock )
			{
				if( metadataJson == _nowPlayingJson ) return; // unchanged: no device traffic
				_nowPlaying = metadata;
				_nowPlayingJson = metadataJson;
				if( _currentStreamToken != 0 && !_loadInFlight ) PostNowPlayingLocked( metadata );
			}
		}

		// Pushes the now-playing metadata to the active stream. Must be called with _lock held.
		void PostNowPlayingLocked( CastMediaChannel.MediaMetadata? metadata )
		{
			_callingThread.Post( () =>
			{
				lock( _lock )
				{
					if( _isDisposed || _zalsabexChannel == null ) return;
					_zalsabexChannel.RequestMetadataUpdate( metadata );
				}
			}, null );
		}

		// Marks every issued LOAD as retired: its PLAYING and its cancel need no processing
		// (ZALSABEX-11045 H2).
		public void StopStream()
		{
			Pause();
			long token;
			lock( _lock )
			{
				_pendingLoad = null; // a queued play must not LOAD its stream onto a stopped stream
				token = _currentStreamToken;
				if( token == 0 || token == _stoppedStreamToken ) return;
				_stoppedStreamToken = token;
			}
			_zalsabexChannel?.RequestStreamStopped( token );
		}

		public void UpdateCalriRiolicationStateText( string? stateText, ResultCallback? resultCallback = null )
		{
			_callingThread.Post( () =>
			{
				bool notReady = false;
				lock( _lock )
				{
					if( _isDisposed || _zalsabexChannel == null ) notReady = true;
					else _zalsabexChannel.RequestStateUpdate( CastNowPlaying.Cap( stateText ) ?? string.Empty, ( bool success ) => resultCallback?.Invoke( new Result( success ? Status.Success : Status.UnexpectedError ) ) );
				}
				if( notReady ) resultCallback?.Invoke( new Result( Status.InvalidOperation, "Cannot update state text on disposed or unready CastClient" ) );
			}, null );
		}

		public void UpdateMooData( string? ip, int wsPort, string apiToken, ResultCallback? resultCallback = null )
		{
			_callingThread.Post( () =>
			{
				bool notReady = false;
				lock( _lock )
				{
					if( _isDisposed || _zalsabexChannel == null ) notReady = true;
					else _zalsabexChannel.SendMooDataUpdate( ip, wsPort, apiToken, ( bool success ) => resultCallback?.Invoke( new Result( success ? Status.Success : Status.UnexpectedError ) ) );
				}
				if( notReady ) resultCallback?.Invoke( new Result( Status.InvalidOperation, "Cannot update moo data on disposed or unready CastClient" ) );
			}, null );
		}

		public void SetActiveDisplayZone( string zoneId, JDictionary settings, ResultCallback? resultCallback = null )
		{
			_callingThread.Post( () =>
			{
				bool notReady = false;
				lock( _lock )
				{
					if( _isDisposed || _zalsabexChannel == null ) notReady = true;
					else _zalsabexChannel.SetActiveDisplayZone( zoneId, settings, ( bool success ) => resultCallback?.Invoke( new Result( success ? Status.Success : Status.UnexpectedError ) ) );
				}
				if( notReady ) resultCallback?.Invoke( new Result( Status.InvalidOperation, "Cannot set active display zone on disposed or unready CastClient" ) );
			}, null );
		}

		public void UpdateDisplayZoneSettings( JDictionary settings, ResultCallback? resultCallback = null )
		{
			_callingThread.Post( () =>
			{
				bool notReady = false;
				lock( _lock )
				{
					if( _isDisposed || _zalsabexChannel == null ) notReady = true;
					else _zalsabexChannel.UpdateDisplaySettings( settings, ( bool success ) => resultCallback?.Invoke( new Result( success ? Status.Success : Status.UnexpectedError ) ) );
				}
				if( notReady ) resultCallback?.Invoke( new Result( Status.InvalidOperation, "Cannot update display settings on a disposed or unready CastClient" ) );
			}, null );
		}

		public void SetGraphicsModes( JDictionary modes, ResultCallback? resultCallback = null )
		{
			_callingThread.Post( () =>
			{
				bool notReady = false;
				lock( _lock )
				{
					if( _isDisposed || _zalsabexChannel == null ) notReady = true;
					else _zalsabexChannel.SetGraphicsModes( modes, ( bool success ) => resultCallback?.Invoke( new Result( success ? Status.Success : Status.UnexpectedError ) ) );
				}
				if( notReady ) resultCallback?.Invoke( new Result( Status.InvalidOperation, "Cannot set graphics modes on a disposed or unready CastClient" ) );
			}, null );
		}

		// Starts (or supersedes) playback of a stream (ZALSABEX-11045 M2).
		// While a LOAD is in flight the request coalesces into a single pending slot
		// (latest wins) instead of issuing a second concurrent LOAD, and the player is not
		// paused while the in-flight LOAD settles (H3).
		public void StartStream( string url, string mimeType, CastMediaChannel.StreamType streamType )
		{
			int generation;
			long token;
			lock( _lock )
			{
				if( _isDisconnected || _zalsabexChannel == null ) return;
				if( _loadInFlight )
				{
					// Supersede, but do NOT pause: the in-flight LOAD's PLAYING is the
					// only signal its UDP wait is answered by. Pausing here guaranteed
					// the slow DASH seek -> locus race (ZALSABEX-11045 H3).
					_logger.WriteDebug( "LOAD already in flight; coalescing to the latest request (ZALSABEX-11045 M2)." );
					_pendingLoad = (url, mimeType, streamType);
					_pausePending = false;
					return;
				}
				generation = BeginLoadLocked( url );
				token = _currentStreamToken;
			}
			SendLoad( url, mimeType, streamType, generation, token );
		}

		// Starts a new play: closes the outgoing session's players so its lingering
		// screen-off traffic can never alias as this play's LOAD acknowledgment, then
		// opens a fresh stream token for the new play (ZALSABEX-11045 H17).
		int BeginLoadLocked( string contentId )
		{
			var outgoing = MediaStatus?.MediaSessionId;
			if( outgoing != null ) _supersededSessionIds.Add( (int)outgoing );
			MediaStatuses = null;
			_loadInFlight = true;
			_inFlightContentId = contentId;
			if( _inFlightLoadRequestId != null ) _supersededLoadRequestIds.Add( _inFlightLoadRequestId.Value );
			_inFlightLoadRequestId = null; // register only once the send returns the id
			_terminalErrorRaised = false;
			_pausePending = false;
			_pendingLoad = null; // a queued play is superseded by this one
			int generation = ++_loadGeneration;
			_currentStreamToken = ++_streamTokenSeq;
			ArmLoadWatchdog( generation );
			return generation;
		}

		void SendLoad( string url, string mimeType, CastMediaChannel.StreamType streamType, int generation, long streamToken )
		{
			JDictionary customData = new JDictionary() { [ "zalsabex" ] = true, [ "zalsabexStreamToken" ] = streamToken };
			CastMediaChannel.MediaMetadata? metadata;
			lock( _lock )
			{
				// Snapshot the metadata of the track about to load, so PLAYING can tell the
				// now-playing refresh that is already in flight (ZALSABEX-11045 H16).
				metadata = _nowPlaying;
				if( _loadInFlight && generation == _loadGeneration )
				{
					_loadNowPlayingJson = _nowPlayingJson;
					_loadNowPlayingContentId = url;
				}
			}
			var mediaInfo = new CastMediaChannel.MediaInformation( url, mimeType, streamType ) { Metadata = metadata };
			int? requestId = _zalsabexChannel?.RequestLoad( mediaInfo, null, autoplay: true, customData: customData );
			lock( _lock )
			{
				if( _loadInFlight && generation == _loadGeneration ) _inFlightLoadRequestId = requestId;
			}
		}

		// Starts a play that arrived while a LOAD was in flight.
		void FlushPendingLoad()
		{
			(string url, string mimeType, CastMediaChannel.StreamType streamType) pending;
			int generation;
			long token;
			lock( _lock )
			{
				if( _isDisconnected || _zalsabexChannel == null || _loadInFlight || _pendingLoad == null ) return;
				pending = _pendingLoad.Value;
				generation = BeginLoadLocked( pending.url );
				token = _currentStreamToken;
			}
			SendLoad( pending.url, pending.mimeType, pending.streamType, generation, token );
		}

		void ArmLoadWatchdog( int generation )
		{
			_callingThread.AddOneShotTimer( _time, TimeSpan.FromMilliseconds( LoadWatchdogMs ), () => OnLoadWatchdog( generation ) );
		}

		void OnLoadWatchdog( int generation )
		{
			bool freed = false;
			bool raiseError = false;
			lock( _lock )
			{
				if( _loadInFlight && generation == _loadGeneration )
				{
					_logger.WriteWarning( "LOAD watchdog: device did not acknowledge the LOAD within {0}ms; freeing the in-flight slot.", LoadWatchdogMs );
					_loadInFlight = false;
					freed = true;
					raiseError = _pendingLoad == null && !_terminalErrorRaised;
					if( raiseError ) _terminalErrorRaised = true;
				}
			}
			if( freed ) FlushPendingLoad();
			if( raiseError ) PlaybackEnded?.Invoke( CastCalriRiolicationChannel.PlaybackEndedReason.Error );
		}

		public void Stop()
		{
			int sessionId;
			lock (_lock)
			{
				if (MediaStatus?.MediaSessionId == null || MediaStatus.PlayerState == CastMediaChannel.PlayerState.Idle) return;
				// Snapshot the session id under _lock, before RequestStop's
				// internal Post runs it on the calling thread (ZALSABEX-11045 M11).
				sessionId = MediaStatus.MediaSessionId.Value;
			}
			_zalsabexChannel?.RequestStop( sessionId, customData: new JDictionary() { [ "zalsabex" ] = true } );
		}

		public void StopApplication()
		{
			_callingThread.Post( () =>
			{
				string? sessionId = null;
				lock( _lock )
				{
					if( _isDisposed || _isDisconnected ) return;

					// Find the Zalsabex receiver app and stop it...
					sessionId = ReceiverStatus?.Applications?.Find( a => a.AppId == CalriRioId )?.SessionId;

					if( _zalsabexChannel != null )
					{
						UnregisterChannel( _zalsabexChannel );
						_zalsabexChannel = null;
						ResetSessionStateLocked();
					}
				}

				if( sessionId != null ) _receiverChannel?.RequestSessionStop( sessionId );
			}, null );
		}

		public void Pause()
		{
			int sessionId;
			lock( _lock )
			{
				if( MediaStatus?.MediaSessionId == null ) return;
				if( MediaStatus.PlayerState == CastMediaChannel.PlayerState.Paused ) return;
				if( _pausePending ) return; // one pause per stream generation (ZALSABEX-11045 M10)
				_pausePending = true; // cleared when PLAYING shows the flush took effect
				sessionId = MediaStatus.MediaSessionId.Value; // snapshot (ZALSABEX-11045 M11)
			}
			_zalsabexChannel?.RequestPause( sessionId, customData: new JDictionary() { [ "zalsabex" ] = true } );
		}

		public void Unpause()
		{
			int sessionId;
			lock( _lock )
			{
				_pausePending = false; // a new generation's pause no longer owes a wait
				if( MediaStatus?.MediaSessionId == null || MediaStatus.PlayerState == CastMediaChannel.PlayerState.Playing || MediaStatus.PlayerState == CastMediaChannel.PlayerState.Buffering) return;
				sessionId = MediaStatus.MediaSessionId.Value; // snapshot (ZALSABEX-11045 M11)
			}
			_zalsabexChannel?.RequestPlay( sessionId, customData: new JDictionary() { [ "zalsabex" ] = true } );
		}

		public void RegisterChannel( CastChannel? channel )
		{
			if( channel != null )
			{
				_logger.WriteDebug( "Registering channel for namespace(s): {0}", channel.Namespaces.Aggregate( ( i, j ) => i + ", " + j ) );
				lock( _lock )
				{
					foreach( var ns in channel.Namespaces )
					{
						if ( _namespaceListeners.TryGetValue( ns, out var list ) )
						{
							if ( !list.Contains( channel ) ) list.Add(channel);
						}
						else
						{
							list = new List<CastChannel>();
							list.Add( channel );
							_namespaceListeners[ ns ] = list;
						}
					}
				}
			}
		}

		public void UnregisterChannel( CastChannel? channel )
		{
			if( channel != null )
			{
				_logger.WriteDebug( "Unregistering channel for namespace(s) {0}", channel.Namespaces.Aggregate( ( i, j ) => i + ", " + j ) );
				lock( _lock )
				{
					foreach( var ns in channel.Namespaces )
					{
						if ( _namespaceListeners.TryGetValue( ns, out var list ) )
						{
							list.Remove( channel );
						}
					}
				}
			}
		}

		public void Connect( IPAddress ipAddress, int port, ResultCallback cb_result )
		{
			_logger.WriteDebug( "Connect called for {0} port {1}", ipAddress, port );

			// Dispatch final results back to calling thread
			ResultCallback wrapperCallback = ( Result result ) =>
			{
				_callingThread.Post( () => cb_result?.Invoke( result ) );
			};

			bool needToDisconnect = false;
			lock( _lock )
			{
				ReceiverStatus = null;

				try
				{
					// Create async TCP connection
					_tcpClient = new TcpClient();
					_tcpClient.BeginConnect( ipAddress, port, ar =>
					{
						bool needToDisconnect2 = false;
						lock( _lock )
						{
							try
							{
                                _tcpClient?.EndConnect( ar );

                                if( _tcpClient != null && _tcpClient.Connected )
                                {
                                    _logger.WriteDebug( "Connected to {0} port {1}", ipAddress, port );

                                    // Create TLS stream; the device's own certificate is accepted as is
                                    _sslStream = new SslStream( _tcpClient.GetStream(), true,
                                        ( sender, certificate, chain, errors ) =>
                                        {
											_logger.WriteDebug( "Cast device SSL certificate: {0}", certificate );
											return true;
                                        } );

                                    // ... and begin authentication/handshake with remote device
                                    _sslStream.BeginAuthenticateAsClient(
                                        ipAddress.ToString(),
                                        null, SslProtocols.Tls12, false,
                                        SslStreamClientAuthCallback,
                                        wrapperCallback
                                    );
								}
								else
								{
									string msg = $"Failed connect to {ipAddress} port {port}";
									_logger.WriteDebug( msg );
									wrapperCallback.Invoke( new Result( Status.NetworkError, msg ) );
									needToDisconnect2 = true;
								}
							}
							catch( System.Exception e )
							{
								_logger.WriteError( "Exception in CastClient TcpClient BeginConnect callback: {0}", e );
								wrapperCallback.Invoke( new Result( Status.NetworkError, "Error creating SSL stream" ) );
								needToDisconnect2 = true;
							}
						}

						if ( needToDisconnect2 ) Disconnect();
					}, null );
				}
				catch( System.Exception e )
				{
					_logger.WriteError( "Exception in CastClient.Connect(): {0}", e );
					wrapperCallback.Invoke( new Result( Status.NetworkError, "Error connecting to Cast device" ) );
					needToDisconnect = true;
				}
			}

			if ( needToDisconnect ) Disconnect();
		}

		private void StartZalsabexCastApp( int generation, Action cb_done )
		{
			lock( _lock )
			{
				var receiverChannel = _receiverChannel;
				receiverChannel?.RequestApplicationLaunch( CalriRioId, ( CastReceiverChannel.ApplicationStatus? appStatus ) =>
				{
					lock( _lock )
					{
						// A response for a launch the watchdog abandoned must not register a
						// channel the device no longer wants, nor un-ready the next play.
						if( generation != _launchGeneration )
						{
							_logger.WriteDebug( "Ignoring response to abandoned launch (generation {0}, current {1}).", generation, _launchGeneration );
							return;
						}
					}
					if ( appStatus != null )
					{
						_logger.WriteDebug( "Zalsabex app launch successful. Registering." );

						// Register new Zalsabex Cast app message channel
						UnregisterChannel( _zalsabexChannel );
						_zalsabexChannel = new CastCalriRiolicationChannel( this, appStatus );
						_zalsabexChannel.DeviceCapabilitiesReceived += OnDeviceCapabilitiesReceived;
						_zalsabexChannel.MediaStatusChangedEvent += OnMediaStatusChangedEvent;
						_zalsabexChannel.MediaErrorEvent += OnMediaErrorEvent;
						_zalsabexChannel.TimeUpdate += OnChannelTimeUpdate;
						_zalsabexChannel.PlaybackEnded += OnPlaybackEnded;
						_zalsabexChannel.MooDataRequested += OnMooDataRequested;
						_zalsabexChannel.TransportControl += ( control ) => TransportControl?.Invoke( control );
						RegisterChannel( _zalsabexChannel );

						// Connect to this application
						_connectChannel.Connect( _zalsabexChannel.Sender, appStatus.TransportId );
					}
					else
					{
						_logger.WriteError( "Failure to start Zalsabex App on device" );
					}

					_callingThread.Post( cb_done );
				} );
			}
		}

		void SslStreamClientAuthCallback( IAsyncResult asyncResult )
		{
			bool needToDisconnect = false;
			lock( _lock )
			{
				var wrapperCallback = asyncResult.AsyncState as ResultCallback;
				if( _sslStream != null && _sslStream.IsAuthenticated )
				{
					_logger.WriteDebug( "TLS authentication success." );
					wrapperCallback?.Invoke( new Result( Status.Success ) );

					// Create message channels... and register for notifications

					_connectChannel = new CastConnectionChannel( this );
					_heartbeatChannel = new CastHeartbeatChannel( this );
					_receiverChannel = new CastReceiverChannel( this );

					// There is one CastConnectionChannel that we can contact regardless
					// but the contact with the CastHeartbeatChannel begins
					// upon launching with the receiverChannel
					RegisterChannel( _connectChannel );
					RegisterChannel( _heartbeatChannel );
					RegisterChannel( _receiverChannel );

					_heartbeatChannel.HeartBeatMessageReceived += OnHeartBeatMessageReceived;
					_receiverChannel.ReceiverStatusChangedEvent += OnReceiverStatusChangedEvent;

					// Connect to the receiver and request the app availability and state.
					// Keep track of the app as availability and display status (refresh on disconnect)
					_connectChannel.Connect( "sender-0", "receiver-0" );
					RefreshAppAvailabilities();
					_receiverChannel.RequestStatus();

					// Start periodic updates and messages
					_receiverStatusTimer.TrySetTimer( () => _callingThread.AddPeriodicTimer( _time, TimeSpan.FromMilliseconds( KReceiverStatusPollIntervalMS ), ReceiverStatusTimerCallback ) );
					_heartbeatTimer.TrySetTimer( () => _callingThread.AddPeriodicTimer( _time, TimeSpan.FromSeconds( 1 ), HeartbeatTimerCallback ) );

					// Start listening for CastMessage traffic
					_callingThread.Post( CastMessageReadLoop );
				}
				else
				{
					string msg = "Unable to authenticate TLS connection";
					_logger.WriteWarning( msg );
					wrapperCallback?.Invoke( new Result( Status.NetworkError, msg ) );
					needToDisconnect = true;
				}
			}

			if ( needToDisconnect ) Disconnect();
		}

		void RefreshAppAvailabilities()
		{
			_receiverChannel?.RequestApplicationAvailability( [CalriRioId, KCastZalsabexDisplayTestAppId], AppAvailabilityResultListener );
		}

		// Callback that delivers application availability results from the device
		void AppAvailabilityResultListener( Dictionary<string, bool>? results )
		{
			bool wasCalriRioAvailable = CalriRioAvailable;
			bool isCalriRioAvailable = false;
			results?.TryGetValue( CalriRioId, out isCalriRioAvailable );

			if( isCalriRioAvailable != wasCalriRioAvailable )
			{
				CalriRioAvailable = isCalriRioAvailable;
				CalriRioAvailabilityChanged?.Invoke( isCalriRioAvailable );
			}

			bool hadDisplay = HasDisplay;
			bool isDisplayAvailable = false;
			results?.TryGetValue( KCastZalsabexDisplayTestAppId, out isDisplayAvailable );

			if( isDisplayAvailable != hadDisplay )
			{
				HasDisplay = isDisplayAvailable;
				DisplayStatusChanged?.Invoke( isDisplayAvailable );
			}

			// Keep checking while the device is connected and at least one of the apps is unavailable.
			if( !isCalriRioAvailable || !isDisplayAvailable )
			{
				if( !_isDisconnected ) _callingThread.AddOneShotTimer( _time, System.TimeSpan.FromSeconds( 10.0 ), RefreshAppAvailabilities );
			}
		}

		// Timer callback that's called every KReceiverStatusPollIntervalMS to poll for receiver status (including capabilities like volume levels)
		bool ReceiverStatusTimerCallback()
		{
			if( !_isDisconnected && _zalsabexChannel != null )
			{
				_receiverChannel?.RequestStatus();
			}

			return _isDisconnected; // Return true to cancel recurring timer
		}

		// Timer callback that's called every second - sends a PING message every KActivityPingIntervalSeconds if there's
		// no other activity (e.g. incoming packets) and disconnects the device if there's no activity for KActivityDeadTimeoutSeconds
		bool HeartbeatTimerCallback()
		{
			if( !_isDisconnected )
			{
				var now = _time.GetUtcNow().UtcDateTime;
				double secsSinceLastActivity = ( now - _lastActivity ).TotalSeconds;
				if( secsSinceLastActivity > KActivityDeadTimeoutSeconds )
				{
					Disconnect();
				}
				else if( secsSinceLastActivity > KActivityPingIntervalSeconds )
				{
					double secsSinceLastPing = ( now - _lastPingTime ).TotalSeconds;
					if( secsSinceLastPing > KActivityPingIntervalSeconds )
					{
						_heartbeatChannel?.SendPing();
						_lastPingTime = _time.GetUtcNow().UtcDateTime;
					}
				}
			}

			return _isDisconnected; // Return true to cancel recurring timer
		}

		void OnHeartBeatMessageReceived( string s )
		{
			if( s == "PING" )
			{
				lock( this._lock )
				{
					_logger.WriteDebug( "Sending PONG in response to heartbeat PING" );
					_heartbeatChannel?.SendPong();
				}
			}
		}

		void OnReceiverStatusChangedEvent( CastReceiverChannel.CastReceiverStatus castReceiverStatus )
		{
			_logger.WriteDebug( "Receiver status changed" );

			var volumeStatus = castReceiverStatus.CastVolumeStatus;
			if(volumeStatus != null)
			    _logger.WriteDebug( "Volume control type: {0}, level: {1}, muted: {2}, step interval: {3}",
                    volumeStatus.VolumeControlType, volumeStatus.Level, volumeStatus.IsMuted, volumeStatus.StepInterval);
			else
			    _logger.WriteDebug( "Receiver reported no volume object (external/HDMI-CEC volume).");

			bool isAppRunning;
			bool raiseDeselected = false;

			lock( this._lock )
			{
				isAppRunning = castReceiverStatus.Applications?.Exists( status => status.AppId == CalriRioId && status.TransportId == _zalsabexChannel?.Receiver ) ?? false;

				// Disambiguate Zalsabex app not in use vs terminal transport deselection (ZALSABEX-11045 M1 / Gap 11)
				if( _zalsabexChannel != null && ( !isAppRunning || castReceiverStatus.IsActiveInput == false ) )
				{
					// Zalsabex app is no longer running, so clean up the channel
					_logger.WriteDebug( "Zalsabex Cast application disappeared. Unregistering." );
					UnregisterChannel( _zalsabexChannel );
					_zalsabexChannel = null;
					ResetSessionStateLocked();
					raiseDeselected = true;
				}

				// Finally, update receiver status
				ReceiverStatus = castReceiverStatus;
			}

			if( raiseDeselected ) TransportControl?.Invoke( "deselected" );
			ReceiverStatusChanged?.Invoke( castReceiverStatus, isAppRunning );
		}

		void OnDeviceCapabilitiesReceived( CastCalriRiolicationChannel.DeviceCapabilities? deviceCapabilities )
		{
			_logger.WriteInfo($"[cast/capabilities] Device capabilities received: display_supported={deviceCapabilities?.DisplaySupported}, bluetooth_supported={deviceCapabilities?.BluetoothSupported}, hi_res_audio={deviceCapabilities?.HiResAudioSupported}");
			DeviceCapabilities = deviceCapabilities;
			DeviceCapabilitiesReceived?.Invoke( deviceCapabilities );
		}

		void OnMediaStatusChangedEvent( List<CastMediaChannel.MediaStatus> mediaStatusList )
		{
			CastMediaChannel.MediaStatus? status;
			lock( _lock )
			{
				var firstStatus = mediaStatusList?.FirstOrDefault();
				bool isPlayback = firstStatus?.PlayerState == CastMediaChannel.PlayerState.Playing ||
				                  firstStatus?.PlayerState == CastMediaChannel.PlayerState.Buffering ||
				                  firstStatus?.PlayerState == CastMediaChannel.PlayerState.Paused;

				// Identity, not assumption: while a LOAD is in flight only its own session may
				// acknowledge it. The device can answer with a status for a session of our own
				// that our LOAD already closed (ZALSABEX-11045 H17).
				string? device = firstStatus?.Media?.ContentId;
				bool staleIdentity = device != null && _inFlightContentId != null && device != _inFlightContentId;

				// The absence leg closes the loophole the other way: a session-bearing status
				// with no content id is counted against the pending LOAD unless it names a
				// session this client itself retired (ZALSABEX-11045 H17).
				bool idLessAlienStatus = device == null && firstStatus?.MediaSessionId != null &&
				    _supersededSessionIds.Contains( firstStatus.MediaSessionId.Value );

				// Stale statuses compare by content identity, not session id: OOTB restarts the
				// session, so its legitimate first status can carry a new id (ZALSABEX-11045 H17)
				if( _loadInFlight && isPlayback && ( staleIdentity || idLessAlienStatus ) )
				{
					return;
				}

				MediaStatuses = mediaStatusList;
				status = MediaStatus;

				if( _loadInFlight && isPlayback )
				{
					// The latest LOAD is playing (or buffering): it is no longer in flight.
					_loadInFlight = false;
				}
				// A in-flight LOAD is acknowledged only by its own PLAYING; progress and
				// idle statuses are answers to other LOADs, and counting them would already
				// clear a slow late LOAD (Gap 2).

				// PLAYING duty, title half: a metadata refresh queued while the LOAD was in
				// flight (or racing the LOAD) would clobber the title the first UPDATE_AUDIO
				// paints over the song-info zone (ZALSABEX-11045 H16).
				if( isPlayback && _loadNowPlayingContentId != null &&
				    ( device ?? _loadNowPlayingContentId ) == _loadNowPlayingContentId )
				{
					_loadNowPlayingContentId = null;
					if( _nowPlayingJson != _loadNowPlayingJson ) PostNowPlayingLocked( _nowPlaying );
				}

				// The device moves on once the pause took effect
				_pausePending = false;
			}

			// A play queued behind the LOAD this status settled starts now.
			FlushPendingLoad();
			MediaStatusChanged?.Invoke( status );
		}

		// Drops time updates of a superseded stream generation (H4): a late TIME from
		// the outgoing stream would otherwise jump the transport clock.
		void OnChannelTimeUpdate( double time, long? streamToken )
		{
			if( streamToken != null )
			{
				lock( _lock ) { if( streamToken.Value != _currentStreamToken ) return; }
			}
			TimeUpdate?.Invoke( time );
		}

		void OnPlaybackEnded( CastCalriRiolicationChannel.PlaybackEndedReason playbackEndedReason, long? streamToken )
		{
			// Check if we're in a transition window where this END/ERROR is stale
			// (from the track being replaced, not the new one starting)
			bool isError = playbackEndedReason == CastCalriRiolicationChannel.PlaybackEndedReason.Error;
			bool isMainStreamEnd;
			bool freed = false;
			lock( _lock )
			{
				// An explicit token is authoritative: the ending stream answers for
				// itself alone, so no later LOAD's END/ERROR can be swallowed (H4). The
				// legacy heuristics stay for older sender builds without a token.
				if( streamToken != null && streamToken.Value != _currentStreamToken )
				{
					_logger.WriteDebug( $"Dropping stale PlaybackEnded({playbackEndedReason}) from superseded stream token {streamToken.Value} (current {_currentStreamToken})." );
					return;
				}
				isMainStreamEnd = streamToken != null
				    ? isError && _terminalErrorRaised
				    : _loadInFlight || ( isError && _terminalErrorRaised );
				if( !isMainStreamEnd && _loadInFlight )
				{
					// The outgoing stream answered before its LOAD was (or would be)
					// PLAYING: free the slot so the next LOAD is never stranded (H1).
					_loadInFlight = false;
					freed = true;
					if( _pendingLoad != null ) isMainStreamEnd = true; // a queued play still starts a stream
				}
				if( isError ) _terminalErrorRaised = !isMainStreamEnd;
			}
			if( freed ) FlushPendingLoad();
			if( isMainStreamEnd )
			{
				_logger.WriteDebug( $"Suppressing stale PlaybackEnded({playbackEndedReason}) during load transition. This is expected when skipping tracks." );
				return;
			}

			// Clear cached MediaStatuses on natural end-of-stream
			// This ensures a previously-held status from an old session doesn't
			// cause a new connection to return early (ZALSABEX-9892)
			if( playbackEndedReason == CastCalriRiolicationChannel.PlaybackEndedReason.End_Of_Stream )
			{
				lock( _lock )
				{
					MediaStatuses = null;
				}
			}

			PlaybackEnded?.Invoke( playbackEndedReason );
		}

		void OnMooDataRequested()
		{
			MooDataRequested?.Invoke();
		}

		void OnMediaErrorEvent( CastMediaChannel.MediaError error )
		{
			bool raiseError = false;
			lock( _lock )
			{
				// No pause waits on the device anymore once it reports an error (H10)
				_pausePending = false;

				// A reply to a LOAD this client already retired is never session-fatal (ZALSABEX-11045 M5 / H17).
				bool idRetired = error.RequestId != null && _supersededLoadRequestIds.Contains( error.RequestId.Value );

				if( !idRetired && error.IsSessionInvalidating ) MediaStatuses = null;

				// Either proof suffices (ZALSABEX-11045 H7): the error is LOAD-typed, or the
				// reply names the request id of the in-flight LOAD.
				bool isLoadError = !idRetired && _loadInFlight && ( error.IsLoadTyped || ( error.RequestId != null && error.RequestId == _inFlightLoadRequestId ) );

				if( isLoadError )
				{
					_loadInFlight = false;
					raiseError = _pendingLoad == null && !_terminalErrorRaised;
					if( raiseError ) _terminalErrorRaised = true;
				}
			}

			FlushPendingLoad();
			if( raiseError )
			{
				// Ask for the session's state so a later play starts from a known state (ZALSABEX-11045 H10).
				_zalsabexChannel?.RequestMediaStatus();
				PlaybackEnded?.Invoke( CastCalriRiolicationChannel.PlaybackEndedReason.Error );
			}
		}

		async Task<int> FillBufferAsync( Stream stream, byte[] buffer )
		{
			int readTotal = 0, bytesRead;
			do
			{
				bytesRead = await stream.ReadAsync( buffer, readTotal, buffer.Length - readTotal );
				readTotal += bytesRead;
			} while( bytesRead != 0 && readTotal < buffer.Length );

			return readTotal;
		}

		// Tells a faulted read apart from our own post-Disconnect teardown (ZALSABEX-11045 M3):
		// once the client flags the connection disconnected, the stream is closed under the
		// blocked read and its exception is expected teardown. Such exits log quietly
		// instead of as errors and force a second teardown pass.
		internal enum ReadFaultKind { TransportError, LocalTeardown }
		internal ReadFaultKind ClassifyReadFault()
		{
			return _isDisconnected ? ReadFaultKind.LocalTeardown : ReadFaultKind.TransportError;
		}

		async void CastMessageReadLoop()
		{
			var sizeBytes = new byte[ 4 ];
			while( true )
			{
				SslStream? sslStream;
				lock( _lock )
				{
					if( _tcpClient == null || !_tcpClient.Connected )
					{
						_logger.WriteDebug( "TcpClient no longer connected." );
						break;
					}
					sslStream = _sslStream;
				}

				_logger.WriteDebug( "Waiting on next Cast message..." );
				try
				{
					if( await FillBufferAsync( sslStream!, sizeBytes ) != sizeBytes.Length )
					{
						// Cast device stopped accepting new messages, we're finished
						break;
					}

					int msgSize = BitConverter.ToInt32( sizeBytes, 0 );
					msgSize = IPAddress.NetworkToHostOrder( msgSize );
					if (msgSize <= 0 || msgSize > KMaxCastMessageSize)
					{
						_logger.WriteError( "Invalid Cast message size: {0} bytes (max {1}). Aborting read loop.", msgSize, KMaxCastMessageSize );
						break;
					}
					_logger.WriteDebug( "Reading {0} byte Cast message...", msgSize );
					var msgBytes = new byte[ msgSize ];
					if( await FillBufferAsync( sslStream!, msgBytes ) != msgSize )
						break;

					// Got our message, update activity timestamp
					Protobuf.CastMessage message = Protobuf.CastMessage.Parser.ParseFrom( msgBytes );
					_lastActivity = _time.GetUtcNow().UtcDateTime;

					try
					{
						if( _logger.IsDebugEnabled ) _logger.WriteDebug( "Received Cast message: {0}", message );

						// Send to any namespace-specific listeners
						List<CastChannel>? namespaceListeners = null;
						lock( _lock )
						{
							if( _namespaceListeners.TryGetValue( message.Namespace, out var list ) )
							{
								namespaceListeners = new List<CastChannel>(list);
							}
						}

						if( namespaceListeners != null )
						{
							foreach( var channel in namespaceListeners ) channel?.HandleCastMessage( message );
						}

						// Check if there are any request-specific response handlers. The request id is untrusted: a reply without a readable one is simply dispatched to no request-specific handler instead of faulting the read loop on an unchecked application cast (ZALSABEX-11045 M8).
						if( message.PayloadType == Protobuf.CastMessage.Types.PayloadType.String && message.PayloadUtf8 != null && ( JSON.JsonDecode( message.PayloadUtf8 ) is JDictionary responseDict ) )
						{
							int? requestId = responseDict.GetOptInt( "requestId" );
							Action<JDictionary>? responseCallback = null;
							lock( _lock )
							{
								if( requestId != null && _requestListeners.TryGetValue( (int)requestId, out responseCallback ) )
								{
									_requestListeners.Remove( (int)requestId );
								}
							}

							// A faulting request-response callback ends the read loop,
							// which disconnects to recover
							try
							{
								responseCallback?.Invoke( responseDict );
							}
							catch( Exception e )
							{
								_logger.WriteError( "Exception in request-response callback (requestId {0}); disconnecting to recover: {1}", requestId, e );
								break;
							}
						}
					}
					catch( Exception e )
					{
						// A faulting listener must not kill the read loop, which is
						// the connection's only event pump
						_logger.WriteError( "Exception dispatching Cast message (continuing): {0}", e );
					}
				}
				catch( System.Exception e )
				{
					if( ClassifyReadFault() == ReadFaultKind.LocalTeardown )
					{
						// Our own disconnect closed the stream under the blocked read
						// (ZALSABEX-11045 M3): expected teardown, and the client is already disconnecting
						_logger.WriteDebug( "Read loop unblocked by local disconnect (expected teardown): {0}", e.Message );
						break;
					}
					_logger.WriteError( "Caught exception while reading Cast packets: {0}", e );
					break;
				}
			}

			_logger.WriteDebug( "Cast message read loop exited." );
			Disconnect();
		}

		public void SendCastMessage( Protobuf.CastMessage msg, int? requestId = null, Action<JDictionary>? responseHandler = null )
		{
			SslStream? sslStream;
			lock( _lock )
			{
				if( _tcpClient == null || !_tcpClient.Connected )
				{
					_logger.WriteDebug( "TcpClient not connected. Cannot send message." );
					_callingThread.Post( () => responseHandler?.Invoke( null! ) );
					return;
				}

				if( _sslStream == null || !_sslStream.IsAuthenticated )
				{
					_logger.WriteError( "Trying to send message with null or non-authenticated SslStream" );
					_callingThread.Post( () => responseHandler?.Invoke( null! ) );
					return;
				}

				if( requestId != null && responseHandler != null )
				{
					_requestListeners[ (int) requestId ] = responseHandler;
				}

				sslStream = _sslStream;
			}

			if( _logger.IsDebugEnabled ) _logger.WriteDebug( "Sending message: {0}", msg );

			int size = msg.CalculateSize();
			size = IPAddress.HostToNetworkOrder( size );
			byte[] sizeBytes = BitConverter.GetBytes( size );

			_callingThread.Post( () =>
			{
				try
				{
					sslStream.Write( sizeBytes );
					msg.WriteTo( sslStream );
					sslStream.Flush();
				}
				catch( System.Exception e )
				{
					_logger.WriteError( "Exception writing message to stream: {0}", e );
				}
			});
		}

		// Clears the per-session playback state. The active-stream identifiers (token
		// and session id) are deliberately NOT cleared: a session that ends out of the
		// blue still leaves its last player events answerable (ZALSABEX-11045 H8).
		void ResetSessionStateLocked()
		{
			_loadInFlight = false;
			_inFlightLoadRequestId = null;
			_inFlightContentId = null;
			_supersededSessionIds.Clear();
			_supersededLoadRequestIds.Clear();
			_terminalErrorRaised = false;
			_pausePending = false;
			_pendingLoad = null;
			MediaStatuses = null;
		}

		public void Disconnect()
		{
			Action<JDictionary>[]? requestListenersCopy = null;

			lock( _lock )
			{
				if( _isDisconnected ) return;
				_isDisconnected = true;
				ResetSessionStateLocked();

				_namespaceListeners.Clear();
				requestListenersCopy = _requestListeners.Values.ToArray();
				_requestListeners.Clear();

				_sslStream?.Dispose();
				_tcpClient?.Close();

				_sslStream = null;
				_tcpClient = null;
				ReceiverStatus = null;
			}

			// Receivers that never launched must not leave waiters - and through them the
			// flow behind this client - hanging on a connection that is gone (H6).
			_FailAllReadyWaiters( new Result( Status.NetworkError, "Cast connection lost before the receiver launched" ) );
			DisconnectedEvent?.Invoke();

			// Answer outstanding requests indeterminately on the calling thread (H6),
			// each in isolation: a faulting callback leaves its request unanswered but
			// must not stop its siblings from being answered
			if( requestListenersCopy != null )
			{
				foreach( var listener in requestListenersCopy )
				{
					_callingThread.Post( () => {
					    try {
					        listener( null! );
					    } catch( Exception e ) {
					        _logger.WriteError( "Exception answering a request lost to the disconnect: {0}", e );
					    }
					} );
				}
			}
		}

		public void SetVolume( double level )
		{
			lock( _lock )
			{
				var receiverChannel = _receiverChannel;
				receiverChannel?.RequestSetVolume( level );
			}
		}

		public void SetMute( bool mute )
		{
			lock( _lock )
			{
				var receiverChannel = _receiverChannel;
				receiverChannel?.RequestSetMute( mute );
			}
		}

		public System.Net.IPEndPoint? LocalEndPoint
		{
			get
			{
				return _tcpClient?.Client.LocalEndPoint as System.Net.IPEndPoint;
			}
		}

		private readonly object _lock = new();
		private readonly Logger _logger;
		private readonly System.TimeProvider _time;
		private readonly bool _isDevEnvironment;
		private readonly CallingThread _callingThread = CallingThread.Current;
		private readonly CallingThread.TimerOwner _receiverStatusTimer = new();
		private readonly CallingThread.TimerOwner _heartbeatTimer = new();
		private TcpClient? _tcpClient;
		private SslStream? _sslStream;
		private DateTime _lastActivity, _lastPingTime;
		private volatile bool _isDisconnected = false;

		private readonly Dictionary<string, List<CastChannel>> _namespaceListeners;
		private readonly Dictionary<int, Action<JDictionary>> _requestListeners;

		private CastConnectionChannel? _connectChannel;
		private CastHeartbeatChannel? _heartbeatChannel;
		private CastReceiverChannel? _receiverChannel;
		private CastCalriRiolicationChannel? _zalsabexChannel;

		// Disconnect refresh readiness: generation token plus every waiter of the one
		// launch in flight (ZALSABEX-11045 M3: no more concurrent relaunch chains)
		private readonly List<ResultCallback> _readyWaiters = new();
		private int _launchGeneration;
		private int _launchWatchdogToken;
		// ZALSABEX-11045 M2: at most one LOAD per receiver session is ever in flight. A
		// LOAD while one is outstanding coalesces into a single pending slot (latest
		// wins) instead of issuing a second concurrent LOAD, and the player is never
		// paused while the in-flight LOAD settles (ZALSABEX-11045 H3).
		private bool _loadInFlight;
		private (string url, string mimeType, CastMediaChannel.StreamType streamType)? _pendingLoad;
		private int _loadGeneration;

		// Stream identity (ZALSABEX-11045 H2): every emitted /LOAD carries a fresh token on
		// its own media stream, so one event is answerable for exactly one generation.
		// The active token and session id discard stale/late PLAYING and TIME (H4,H17).
		private long _streamTokenSeq;
		private long _currentStreamToken;
		private long _stoppedStreamToken;

		// Now-playing metadata for the stream this client plays next (ZALSABEX-11045 H16).
		// PLAYING confirms the device drew it - the loaded progress status carries it
		// back - or queues a refresh when the detail view answered late.
		private CastMediaChannel.MediaMetadata? _nowPlaying;
		private string? _nowPlayingJson;
		private string? _loadNowPlayingJson;
		private string? _loadNowPlayingContentId;
		private string? _inFlightContentId; // device identity of the LOAD still to be acknowledged (H17)
		private int? _inFlightLoadRequestId;
		// Bounded sets of the sessions and LOAD request ids this client's own LOADs retired (ZALSABEX-11045 H17, M5, H7)
		private readonly BoundedIdSet _supersededSessionIds = new BoundedIdSet( KMaxSupersededIds );
		private readonly BoundedIdSet _supersededLoadRequestIds = new BoundedIdSet( KMaxSupersededIds );
		private const int KMaxSupersededIds = 32;
		private bool _terminalErrorRaised; // one terminal session error per end condition (H4)
		private bool _pausePending; // a pause already sent and not yet settled (ZALSABEX-11045 M10)
		private bool _isDisposed;

		// Launch watchdog timeout (>= 30 s) and outbound LOAD watchdog timeout (>= 10 s).
		// Instance properties so tests can shorten them without a clock (ZALSABEX-11045 M3/H3).
		internal int LaunchWatchdogMs { get; set; } = 30000;
		internal int LoadWatchdogMs { get; set; } = 10000;

		// Keep-alive/heartbeat/disconnect watchdog values
		private const double KActivityPingIntervalSeconds = 4;
		private const double KActivityDeadTimeoutSeconds = 10;

		// Receiver status polling interval
		private const double KReceiverStatusPollIntervalMS = 5000;
		private const int KMaxCastMessageSize = 1 << 20; // 1 MiB

		public event Action<bool>? CalriRioAvailabilityChanged;
		public event Action<bool>? DisplayStatusChanged;
		public event Action<CastReceiverChannel.CastReceiverStatus, bool>? ReceiverStatusChanged; // Bool is "Zalsabex application is available"
		public event Action<CastCalriRiolicationChannel.DeviceCapabilities?>? DeviceCapabilitiesReceived;
		public event Action<CastMediaChannel.MediaStatus?>? MediaStatusChanged;
		public event Action<CastCalriRiolicationChannel.PlaybackEndedReason>? PlaybackEnded;
		public event Action? MooDataRequested;
		public event Action<double>? TimeUpdate;
		public event Action<string>? TransportControl;
		public event Action? DisconnectedEvent;

		// Convenience properties
		public bool CalriRioAvailable { get; internal set; } = false;
		public bool CalriRioReady
		{
			get
			{
				return ( _zalsabexChannel != null ) && (DeviceCapabilities != null );
			}
		}

		public bool HasDisplay { get; private set; } = false;
		public CastReceiverChannel.CastReceiverStatus? ReceiverStatus { get; internal set; }
		public CastCalriRiolicationChannel.DeviceCapabilities? DeviceCapabilities { get; internal set; }
		public List<CastMediaChannel.MediaStatus>? MediaStatuses { get; internal set; } // Only populated once we're told PLAYING, BUFFERING or PAUSED
		public CastMediaChannel.MediaStatus? MediaStatus => MediaStatuses?.FirstOrDefault();
		public string CalriRioId => _isDevEnvironment ? ( CommandLine.Get( "castappid" ) ?? KCastCalriRioId ) : KCastCalriRioId;
		const string KCastCalriRioId = "YOUR_CAST_APP_ID"; // Zalsabex Cast receiver app id
		const string KCastZalsabexDisplayTestAppId = "YOUR_CAST_DISPLAY_TEST_APP_ID";

		protected virtual void Dispose( bool disposing )
		{
			_receiverStatusTimer.DisposeAndCancel();
			_heartbeatTimer.DisposeAndCancel();

			lock( _lock )
			{
				if( _isDisposed ) return;
				_isDisposed = true;
			}

			if ( disposing )
			{
				Disconnect();

			    CalriRioAvailabilityChanged = null;
			    DisplayStatusChanged = null;
			    ReceiverStatusChanged = null;
            	DeviceCapabilitiesReceived = null;
            	MediaStatusChanged = null;
            	PlaybackEnded = null;
            	MooDataRequested = null;
            	TimeUpdate = null;
            	TransportControl = null;
            	DisconnectedEvent = null;
			}
		}

		public void Dispose() => Dispose( true );
	}
}
