/*
 * Maintains one TLS connection to a Cast receiver and routes protobuf CastMessages between it and
 * channel objects registered by namespace. Connect opens TCP and then TLS. On successful
 * authentication, the connection, heartbeat and receiver channels are created and registered,
 * status and heartbeat timers start, and the read loop begins. ReadyApplication then launches the
 * receiver app, loads a script and asks for device capabilities, after which the app commands go
 * through the application channel. Incoming frames are a 4-byte big-endian length followed by the
 * message, delivered to every channel for its namespace and, for JSON carrying a requestId, to a
 * one-shot handler. State is guarded by _lock, most work is posted to the calling thread, and
 * Disconnect tears the connection down once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Base;
using Google.Protobuf;
using Zalsabex.Audio.Cast.Protobuf;
using Zalsabex.JSONExtensions;
using Eldelin.Playback;
using Eldelin.Spec;

namespace Eldelin.Audio.Cast
{
    // Class encapsulating a connection to a Chromecast device. Handles channel
    // registration, connection and communication with the device.
    public class CastClient : IDisposable
    {
        // Custom cast application IDs
        public bool HasDisplay = false;
        /// <summary>
        /// App ID launched through CalriRioId, unless the dev environment overrides it with the
        /// castappid command-line value.
        /// </summary>
        const string KCastCalriRioId = "6242A3BE";
        /// <summary>
        /// This app is only queried for availability. Its result drives HasDisplay and
        /// DisplayStatusChanged.
        /// </summary>
        const string KCastZalsabexDisplayTestAppId = "C86322D2";

        // How frequently the client should ping and how long period of time
        // before we declare the connection dead.
        const double KActivityPingIntervalSeconds = 4.0;
        /// <summary>
        /// Used with the 1-second heartbeat timer: silence of more than 4 s sends a ping, at most
        /// one every 4 s, and silence of more than 10 s disconnects.
        /// </summary>
        const double KActivityDeadTimeoutSeconds = 10.0;

        /// <summary>
        /// In milliseconds, unlike the two timeouts above, which are in seconds.
        /// </summary>
        const double KReceiverStatusPollIntervalMS = 5.0 * 1000;

        /// <summary>
        /// Monitor locks are reentrant, so methods that call RegisterChannel, UnregisterChannel or
        /// Disconnect while holding _lock re-enter it without blocking.
        /// </summary>
        private readonly object _lock = new object();
        
        /// <summary>
        /// Captured when the client is constructed. Posted callbacks, writes and timers all run
        /// through this thread object.
        /// </summary>
        private readonly CallingThread _callingThread = CallingThread.Current;

        private readonly Logger _logger;

        // These fields should be accessed only under _lock
        private TcpClient _tcpClient;
        private SslStream _sslStream;
        /// <summary>
        /// Refreshed for every message the read loop parses. The heartbeat measures silence from
        /// this time.
        /// </summary>
        private DateTime _lastActivity;
        private DateTime _lastPingTime;
        /// <summary>
        /// Set by Disconnect and never reset in this class. Timer callbacks return it, and
        /// availability rechecks stop being scheduled once it is set.
        /// </summary>
        private bool _isDisconnected;

        /// <summary>
        /// Maps each namespace to its channels. A channel with several namespaces appears in each
        /// of their lists.
        /// </summary>
        private readonly Dictionary<string, List<CastChannel>> _namespaceListeners;
        /// <summary>
        /// One-shot response handlers keyed by requestId. An entry is removed when its response
        /// arrives, or cleared by Disconnect.
        /// </summary>
        private readonly Dictionary<int, Action<JDictionary>> _requestListeners;

        private CastConnectionChannel _connectChannel;
        private CastHeartbeatChannel _heartbeatChannel;
        private CastReceiverChannel _receiverChannel;
        /// <summary>
        /// Non-null only after a successful app launch, and set back to null when the receiver no
        /// longer lists the app. Every app command checks it.
        /// </summary>
        private CastCalriRiolicationChannel _zalsabexChannel;

        // Event for Zalsabex app availability
        public event Action<bool> CalriRioAvailabilityChanged;

        // Event for Display app availability
        public event Action<bool> DisplayStatusChanged;

        // Event for when any new receiver statuses are parsed
        public event Action<CastReceiverChannel.CastReceiverStatus, bool> ReceiverStatusChanged;

        // Event for when the setup information for zalsabex cast device has been received
        public event Action<CastCalriRiolicationChannel.DeviceCapabilities> DeviceCapabilitiesReceived;

        // Event for when any new Cast media statuses are parsed
        public event Action<CastMediaChannel.MediaStatus> MediaStatusChanged;

        // Event for when playback has ended
        public event Action<CastCalriRiolicationChannel.PlaybackEndedReason> PlaybackEnded;

        // Event for when the receiver hardware is asking for setup data to send to the Display
        public event Action MooDataRequested;

        // Event emitted when this client manually closes its socket to the receiver
        public event Action DisconnectedEvent;

        // Event for position changes
        public event Action<double> TimeUpdate;

        // Event for transport control commands via the Cast mechanism
        public event Action<string> TransportControl;

        public bool CalriRioAvailable { get; set; }

        /// <summary>
        /// Requires both the app channel and received capabilities.
        /// </summary>
        public bool CalriRioReady => _zalsabexChannel != null && DeviceCapabilities != null;

        public CastReceiverChannel.CastReceiverStatus ReceiverStatus { get; set; }

        public CastCalriRiolicationChannel.DeviceCapabilities DeviceCapabilities { get; set; }

        public List<CastMediaChannel.MediaStatus> MediaStatuses { get; set; }

        public CastMediaChannel.MediaStatus MediaStatus
        {
            // The first reported status, or null when the list is null or empty.
            get { return MediaStatuses?.FirstOrDefault(); }
        }

        public IPEndPoint LocalEndPoint
        {
            get
            {
                // Get the underlying connection info for ip/port data, etc
                return _tcpClient?.Client.LocalEndPoint as IPEndPoint;
            }
        }

        public string CalriRioId => Utils.IsDevEnvironment ? EldelinCommandLine.Get("castappid") ?? KCastCalriRioId : KCastCalriRioId;

        private bool _isDisposed;

        /// <summary>
        /// Only prepares the logger and empty maps. No network activity happens until Connect.
        /// </summary>
        public CastClient(CastDeviceData deviceData)
        {
            _logger = new Logger(null, "castdebug", "zalsabex.broker.transport.cast_debug", new string[] { "cast/client", deviceData.DeviceId }, null, null, false);

            _namespaceListeners = new Dictionary<string, List<CastChannel>>();
            _requestListeners = new Dictionary<int, Action<JDictionary>>();

            _lastActivity = _lastPingTime = DateTime.UtcNow;
            _isDisconnected = false;
        }

        // Ensures the Cast device is ready to accept media control commands for Zalsabex. 
        // Required prereq before calling any other methods on CastClient.
        public void ReadyApplication(string localScriptlUrl, ResultCallback cb_result)
        {
            // The whole launch sequence starts on the calling thread while holding _lock.
            _callingThread.Post(() =>
            {
                lock (_lock)
                {
                    // Only need to launch the app once. Check for valid channel and capabilities.
                    if (!CalriRioReady)
                    {
                        // Chain: launch the app, check its channel, load the script, then request
                        // capabilities. cb_result is called exactly once on each path, and
                        // OnDeviceCapabilitiesReceived stores the capabilities themselves.
                        StartZalsabexCastApp(() =>
                        {
                            // Check that the application was launched correctly
                            if (_zalsabexChannel == null)
                            {
                                cb_result(new Result(Status.NetworkError, "Unable to launch Zalsabex on Chromecast device"));
                                return;
                            }

                            // Now that the application is running, load our control script into the sandbox
                            _zalsabexChannel.RequestScript(localScriptlUrl, (success) =>
                            {
                                if (success)
                                {
                                    /* Now request device setup capabilities and return result. The device is not
                                    fully setup until this result is returned. Eg, to turn on the video display
                                    we must send device setup and capabilities to the device.
                                    */
                                    _zalsabexChannel.RequestDeviceCapabilities((capabilities) => 
                                    {
                                        cb_result(new Result(Status.Success));
                                    });
                                } 
                                else
                                {
                                    cb_result(new Result(Status.NetworkError, "Unable to load script " + localScriptlUrl));
                                }
                            });
                        });
                    } 
                    else // Cast app already running.
                    {
                        _logger.WriteDebug("Application running and device capabilities already available. No need to launch application.");
                        // Posted again so that cb_result runs outside this lock, just as it does
                        // on the launch path.
                        _callingThread.Post(() => { cb_result(new Result(Status.Success));});
                    }
                }
            });
        }

        // Updates the state text for our current application on the Cast receiver if it is running
        public void UpdateCalriRiolicationStateText(string stateText, ResultCallback resultCallback = null)
        {
            _callingThread.Post(() =>
            {
                lock (_lock)
                {
                    // Guard shared by the app commands: a disposed client or a missing app channel
                    // reports InvalidOperation at once and sends nothing.
                    if (_isDisposed || _zalsabexChannel == null)
                    {
                        resultCallback?.Invoke(new Result(Status.InvalidOperation, "Cannot update state text on disposed or unready CastClient"));
                        return;
                    }

                    // A null text is sent as an empty string. A false reply from the channel maps
                    // to UnexpectedError.
                    _zalsabexChannel.RequestStateUpdate(stateText ?? string.Empty, (success) =>
                    {
                        if (resultCallback != null)
                        {
                            resultCallback(new Result(success ? Status.Success : Status.UnexpectedError));
                        }
                    });
                }
            }, null);
        }

        public void UpdateMooData(string ip, int wsPort, string apiToken, ResultCallback resultCallback = null)
        {
            _callingThread.Post(() =>
            {
                lock (_lock)
                {
                    if (_isDisposed || _zalsabexChannel == null)
                    {
                        resultCallback?.Invoke(new Result(Status.InvalidOperation, "Cannot update moo data on disposed or unready CastClient"));
                        return;
                    }

                    // The address, port and token are forwarded unchanged to the app channel.
                    _zalsabexChannel.SendMooDataUpdate(ip, wsPort, apiToken, (success) =>
                    {
                        if (resultCallback != null)
                        {
                            resultCallback(new Result(success ? Status.Success : Status.UnexpectedError));
                        }
                    });
                }
            }, null);
        }

        public void SetActiveDisplayZone(string zoneId, JDictionary settings, ResultCallback resultCallback = null)
        {
            _callingThread.Post(() =>
            {
                lock (_lock)
                {
                    if (_isDisposed || _zalsabexChannel == null)
                    {
                        resultCallback?.Invoke(new Result(Status.InvalidOperation, "Cannot set active display zone on disposed or unready CastClient"));
                        return;
                    }

                    // The zone id and settings are passed through as given, and the reply is
                    // mapped to a Result the same way as for the other commands.
                    _zalsabexChannel.SetActiveDisplayZone(zoneId, settings, (success) =>
                    {
                        if (resultCallback != null)
                        {
                            resultCallback(new Result(success ? Status.Success : Status.UnexpectedError));
                        }
                    });
                }
            }, null);
        }

        public void UpdateDisplayZoneSettings(JDictionary settings, ResultCallback resultCallback = null)
        {
            _callingThread.Post(() =>
            {
                lock (_lock)
                {
                    if (_isDisposed || _zalsabexChannel == null)
                    {
                        resultCallback?.Invoke(new Result(Status.InvalidOperation, "Cannot update display settings on a disposed or unready CastClient"));
                        return;
                    }

                    // Same guard and result mapping as the other display commands.
                    _zalsabexChannel.UpdateDisplaySettings(settings, (success) =>
                    {
                        if (resultCallback != null)
                        {
                            resultCallback(new Result(success ? Status.Success : Status.UnexpectedError));
                        }
                    });
                }
            }, null);
        }

        public void SetGraphicsModes(JDictionary modes, ResultCallback resultCallback = null)
        {
            _callingThread.Post(() =>
            {
                lock (_lock)
                {
                    if (_isDisposed || _zalsabexChannel == null)
                    {
                        resultCallback?.Invoke(new Result(Status.InvalidOperation, "Cannot set graphics modes on a disposed or unready CastClient"));
                        return;
                    }

                    // The modes dictionary is forwarded to the app channel without changes.
                    _zalsabexChannel.SetGraphicsModes(modes, (success) =>
                    {
                        if (resultCallback != null)
                        {
                            resultCallback(new Result(success ? Status.Success : Status.UnexpectedError));
                        }
                    });
                }
            }, null);
        }

        // Send a load request to the Cast device with a URL and media type information
        public void StartStream(string url, string mimeType, CastMediaChannel.StreamType streamType)
        {
            // Clear out our reported media statuses, as we are about to change to a new track
            lock (_lock)
            {
                // While this is null, MediaStatus reads null, so Stop, Pause and Unpause do
                // nothing until the receiver reports on the new load.
                MediaStatuses = null;
            }

            CastMediaChannel.MediaInformation mediaInfo = new CastMediaChannel.MediaInformation(url, mimeType, streamType);
            // Without a running app channel, the load is skipped without any error.
            _zalsabexChannel?.RequestLoad(mediaInfo);
        }

        // Stop playback completely
        public void Stop()
        {
            // Reads the property once, so every check below uses the same status.
            var mediaStatus = MediaStatus;
            // Stop is sent only with a known session id while the player is not already idle. The
            // customData flag accompanies every transport request from this class.
            if (mediaStatus != null && mediaStatus.MediaSessionId != null && mediaStatus.PlayerState != CastMediaChannel.PlayerState.Idle)
            {
                _zalsabexChannel?.RequestStop(mediaStatus.MediaSessionId.Value, customData: new JDictionary { { "zalsabex", true } });
            }
        }

        // Pause playback
        public void Pause()
        {
            var mediaStatus = MediaStatus;
            // Skipped when the player is already paused.
            if (mediaStatus != null && mediaStatus.MediaSessionId != null && mediaStatus.PlayerState != CastMediaChannel.PlayerState.Paused)
            {
                _zalsabexChannel?.RequestPause(mediaStatus.MediaSessionId.Value, customData: new JDictionary { { "zalsabex", true } });
            }
        }

        // Unpause playback
        public void Unpause()
        {
            var mediaStatus = MediaStatus;
            // Skipped while the player is playing or buffering.
            if (mediaStatus != null && mediaStatus.MediaSessionId != null && mediaStatus.PlayerState != CastMediaChannel.PlayerState.Playing && mediaStatus.PlayerState != CastMediaChannel.PlayerState.Buffering)
            {
                _zalsabexChannel?.RequestPlay(mediaStatus.MediaSessionId.Value, customData: new JDictionary { { "zalsabex", true } });
            }
        }

        // Registers a channel with this client instance for relaying messages.
        public void RegisterChannel(CastChannel channel)
        {
            if (channel == null)
            {
                return;
            }

            // Aggregate needs at least one element, so a channel must declare at least one
            // namespace or this call throws before anything is registered.
            _logger.WriteDebug("Registering channel for namespace(s): {0}", channel.Namespaces.Aggregate((i,j) => i + ", " + j));

            lock (_lock)
            {
                foreach (var ns in channel.Namespaces)
                {
                    List<CastChannel> nsListeners;
                    if (_namespaceListeners.TryGetValue(ns, out nsListeners))
                    {
                        // Registering the same channel twice adds it only once per namespace, so
                        // it never gets the same message twice.
                        if (!nsListeners.Contains(channel))
                        {
                            nsListeners.Add(channel);
                        }
                    }
                    else
                    {
                        nsListeners = new List<CastChannel> { channel };
                        _namespaceListeners[ns] = nsListeners;
                    }
                }
            }
        }

        // Unregisters a channel
        public void UnregisterChannel(CastChannel channel)
        {
            if (channel == null)
            {
                return;
            }

            _logger.WriteDebug("Unregistering channel for namespace(s) {0}", channel.Namespaces.Aggregate((i,j) => i + ", " + j));

            lock (_lock)
            {
                foreach (var ns in channel.Namespaces)
                {
                    List<CastChannel> nsListeners;
                    if (_namespaceListeners.TryGetValue(ns, out nsListeners))
                    {
                        // Removing a channel that is absent does nothing, and emptied lists stay
                        // in the map.
                        nsListeners.Remove(channel);
                    }
                }
            }
        }

        // Function to make tcp and ssl connection to device
        public void Connect(IPAddress ipAddress, int port, ResultCallback cb_result)
        {
            _logger.WriteDebug("Connect called for {0} port {1}", ipAddress, port);

            // Wrap the callback in the Post as its passed to a new thread
            ResultCallback wrapperCallback = (Result result) =>
            {
                _callingThread.Post(()=>{cb_result?.Invoke(result);});
            };

            lock (_lock)
            {
                // Cleared so that a status from an earlier connection is not seen while this one
                // is being set up.
                ReceiverStatus = null;

                try
                {
                    _tcpClient = new TcpClient();
                    // Returns as soon as the connect has started. The outcome arrives later
                    // through cb_result.
                    _tcpClient.BeginConnect(ipAddress, port, ar =>
                    {
                        lock (_lock)
                        {
                            try
                            {
                                // If the socket is not connected after BeginConnect completes, the
                                // attempt has failed: the error is reported and the client
                                // disconnects.
                                if (_tcpClient != null && _tcpClient.Connected)
                                {
                                    _logger.WriteDebug("Connected to {0} port {1}", ipAddress, port);
                                    // The second argument (true) keeps the network stream open
                                    // when the SslStream is disposed. Disconnect closes the
                                    // TcpClient separately.
                                    _sslStream = new SslStream(_tcpClient.GetStream(), true, (sender, certificate, chain, errors) => {
                                        _logger.WriteDebug("Cast device SSL certificate: {0}", certificate);
                                        return true;
                                    }); // We don't need to check any certs

                                    // The client authenticates with TLS 1.2 only, using the IP
                                    // string as the host name and no revocation check.
                                    // wrapperCallback travels as the async state to
                                    // SslStreamClientAuthCallback.
                                    _sslStream.BeginAuthenticateAsClient(ipAddress.ToString(), null, SslProtocols.Tls12, false, SslStreamClientAuthCallback, wrapperCallback);
                                } 
                                else
                                {
                                    string error = $"Failed connect to {ipAddress} port {port}";
                                    _logger.WriteDebug(error);
                                    wrapperCallback(new Result(Status.NetworkError, error));
                                    Disconnect();
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.WriteError("Exception in CastClient TcpClient BeginConnect callback: {0}", e.StackTrace);
                                wrapperCallback(new Result(Status.NetworkError, "Error creating SSL stream"));
                            }
                            finally
                            {
                                _tcpClient?.EndConnect(ar);
                            }
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    _logger.WriteError("Exception in CastClient.Connect(): {0}", e.StackTrace);
                    // Reached when creating the client or starting the connect throws
                    // synchronously.
                    wrapperCallback(new Result(Status.NetworkError, "Error connecting to Cast device"));
                }
            }
        }

        // Launches the Zalsabex Cast receiver app.
        private void StartZalsabexCastApp(Action cb_done)
        {
            lock (_lock)
            {
                // Does nothing while the receiver channel is null, which is the case until TLS
                // authentication has succeeded.
                _receiverChannel?.RequestApplicationLaunch(CalriRioId, appStatus =>
                {
                    if (appStatus != null)
                    {
                        _logger.WriteDebug("Zalsabex app launch successful. Registering.");
                        // The previous app channel is unregistered before being replaced, so it
                        // stops receiving messages.
                        UnregisterChannel(_zalsabexChannel);
                        _zalsabexChannel = new CastCalriRiolicationChannel(this, appStatus);
                        _zalsabexChannel.DeviceCapabilitiesReceived += OnDeviceCapabilitiesReceived;
                        _zalsabexChannel.MediaStatusChangedEvent += OnMediaStatusChangedEvent;
                        _zalsabexChannel.TimeUpdate += (time) => { TimeUpdate?.Invoke(time); };
                        _zalsabexChannel.PlaybackEnded += OnPlaybackEnded;
                        _zalsabexChannel.MooDataRequested += OnMooDataRequested;
                        _zalsabexChannel.TransportControl += (control) => { TransportControl?.Invoke(control); };
                        RegisterChannel(_zalsabexChannel);

                        // Opens a virtual connection from the new channel's sender id to the app's
                        // transport id before any app messages are exchanged.
                        _connectChannel.Connect(_zalsabexChannel.Sender, appStatus.TransportId);
                    }
                    else
                    {
                        _logger.WriteError("Failure to start Zalsabex App on device");
                    }


                    // Posted on both success and failure. Callers tell the two apart by checking
                    // _zalsabexChannel.
                    _callingThread.Post(cb_done); // Wrap the callback in the Post as its passed to a new task
                });
            }
        }

        private void SslStreamClientAuthCallback(IAsyncResult asyncResult)
        {
            lock (_lock)
            {
                // This is the wrapperCallback passed as state in Connect.
                ResultCallback resultCallback = asyncResult.AsyncState as ResultCallback;
                
                if (_sslStream != null && _sslStream.IsAuthenticated)
                {
                    _logger.WriteDebug("TLS authentication success.");
                    // Success is reported before the channels exist, but the callback is posted
                    // and so runs after this method returns.
                    resultCallback?.Invoke(new Result(Status.Success));

                    // Set up the channels.
                    _connectChannel = new CastConnectionChannel(this);
                    _heartbeatChannel = new CastHeartbeatChannel(this);
                    _receiverChannel = new CastReceiverChannel(this);
                    RegisterChannel(_connectChannel);
                    RegisterChannel(_heartbeatChannel);
                    RegisterChannel(_receiverChannel);

                    // Register for notification when select events occur on the channel. Important ones are statuses, Zalsabex app started/stopped, etc.
                    _heartbeatChannel.HeartBeatMessageReceived += OnHeartBeatMessageReceived;
                    _receiverChannel.ReceiverStatusChangedEvent += OnReceiverStatusChangedEvent;

                    // Opens the virtual connection to the receiver itself, which carries the
                    // platform messages before any app is involved.
                    _connectChannel.Connect("sender-0", "receiver-0");
                    // Checks availability for both app IDs. The listener reschedules itself while
                    // either app is missing.
                    RefreshAppAvailabilities();
                    _receiverChannel.RequestStatus();

                    // Start polling receiver status
                    _callingThread.AddPeriodicTimer(KReceiverStatusPollIntervalMS, ReceiverStatusTimerCallback);

                    // Start heartbeat. Will ping and disconnect if receiver is not behaving
                    _callingThread.AddPeriodicTimer(1000, HeartbeatTimerCallback);

                    // Posted last, so the channels and listeners are in place before the first
                    // incoming message is delivered.
                    _callingThread.Post(CastMessageReadLoop); // Lastly, start the read loop to handle received messages
                }
                else
                {
                    string error = "Unable to authenticate TLS connection";
                    _logger.WriteError(error);
                    resultCallback?.Invoke(new Result(Status.NetworkError, error));
                    // A failed handshake closes the socket and clears all listeners.
                    Disconnect();
                }
            }
        }

        private void RefreshAppAvailabilities()
        {
            // Asks about both IDs in a single request. AppAvailabilityResultListener is the reply
            // handler.
            _receiverChannel?.RequestApplicationAvailability(new[] { CalriRioId, KCastZalsabexDisplayTestAppId }, AppAvailabilityResultListener);
        }

        private void AppAvailabilityResultListener(Dictionary<string, bool> results)
        {
            bool oldCalriRioAvailable = CalriRioAvailable;
            var calriRioIsAvailable = false;
            // TryGetValue leaves the value false when the ID is missing, so a missing ID or a null
            // result counts as unavailable.
            results?.TryGetValue(CalriRioId, out calriRioIsAvailable);
            // The property and the event change only when the value flips.
            if (calriRioIsAvailable != oldCalriRioAvailable)
            {
                CalriRioAvailable = calriRioIsAvailable;
                CalriRioAvailabilityChanged?.Invoke(calriRioIsAvailable);
            }

            var oldDisplayAvailable = HasDisplay;
            var displayIsAvailable = false;
            results?.TryGetValue(KCastZalsabexDisplayTestAppId, out displayIsAvailable);
            if (oldDisplayAvailable != displayIsAvailable)
            {
                HasDisplay = displayIsAvailable;
                DisplayStatusChanged?.Invoke(displayIsAvailable);
            }

            // If either app was not available, re-check in a bit in case the user starts it later.
            if (!calriRioIsAvailable || !displayIsAvailable)
            {
                if (!_isDisconnected)
                {
                    // Rechecks every 10 s while either app is missing, until the client
                    // disconnects.
                    _callingThread.AddOneShotTimer(10000, RefreshAppAvailabilities);
                }
            }
        }

        // We want to poll slowly for unscheduled receiver status changes because
        // it is not guaranteed that the Cast device will send events on important
        // changes (e.g. app stopped)
        private bool ReceiverStatusTimerCallback()
        {
            // Polls only while the app channel exists, which is when an app disappearance matters.
            if (!_isDisconnected && _zalsabexChannel != null)
            {
                _receiverChannel?.RequestStatus();
            }
            return _isDisconnected;
        }

        private bool HeartbeatTimerCallback()
        {
            // Check here to see if we need to hang up on the device.
            if (!_isDisconnected)
            {
                var now = DateTime.UtcNow;
                // Example: if the last message came 6 s ago and the last ping 5 s ago, a ping is
                // sent. At 11 s of silence, Disconnect runs instead.
                double sinceLastActivity = (now - _lastActivity).TotalSeconds;
                if (sinceLastActivity > KActivityDeadTimeoutSeconds)
                {
                    Disconnect();
                }
                else if (sinceLastActivity > KActivityPingIntervalSeconds)
                {
                    // Without this check, a ping would go out every second once silence passed 4
                    // s.
                    if ((now - _lastPingTime).TotalSeconds > KActivityPingIntervalSeconds) // Rate limit pings
                    {
                        _heartbeatChannel?.SendPing();
                        _lastPingTime = DateTime.UtcNow;
                    }
                } 
            }

            return _isDisconnected;
        }

        private void OnHeartBeatMessageReceived(string s)
        {
            // Only PING gets a reply. Any other heartbeat message, such as a PONG, has already
            // refreshed _lastActivity in the read loop.
            if (s == "PING")
            {
                lock (_lock)
                {
                    _logger.WriteDebug("Sending PONG in response to heartbeat PING");
                    _heartbeatChannel?.SendPong();
                }
            }
        }

        private void OnReceiverStatusChangedEvent(CastReceiverChannel.CastReceiverStatus castReceiverStatus)
        {
            _logger.WriteDebug("Receiver status changed");
            var volumeData = castReceiverStatus.CastVolumeStatus;
            _logger.WriteDebug("Volume control type: {0}, level: {1}, muted: {2}, step interval: {3}", volumeData.VolumeControlType, volumeData.Level, volumeData.IsMuted, volumeData.StepInterval);

            bool calriRioRunning;
            lock (_lock)
            {
                // The app counts as running only if an entry has the app ID and a transport id
                // equal to the current channel's Receiver.
                var calriRioIsRunning = castReceiverStatus.Applications?.Exists(status => status.AppId == CalriRioId && status.TransportId == _zalsabexChannel?.Receiver) ?? false;
                // The channel is dropped when the app is gone or the receiver reports it is not
                // the active input. A null IsActiveInput counts as active, and "deselected" is
                // sent to TransportControl subscribers.
                if (_zalsabexChannel != null && (!calriRioIsRunning || !(castReceiverStatus.IsActiveInput ?? true)))
                {
                    _logger.WriteDebug("Zalsabex Cast application disappeared. Unregistering.");
                    UnregisterChannel(_zalsabexChannel);
                    _zalsabexChannel = null;
                    TransportControl?.Invoke("deselected");
                }
                ReceiverStatus = castReceiverStatus;
                calriRioRunning = calriRioIsRunning;
            }
            // Raised after the lock is released, using the values captured under it.
            ReceiverStatusChanged?.Invoke(castReceiverStatus, calriRioRunning);
        }

        private void OnDeviceCapabilitiesReceived(CastCalriRiolicationChannel.DeviceCapabilities deviceCapabilities)
        {
            // Stored before the event fires, so handlers already see CalriRioReady as true.
            DeviceCapabilities = deviceCapabilities;
            DeviceCapabilitiesReceived?.Invoke(deviceCapabilities);
        }

        private void OnMediaStatusChangedEvent(List<CastMediaChannel.MediaStatus> mediaStatusList)
        {
            CastMediaChannel.MediaStatus mediaStatus;
            lock (_lock)
            {
                // The whole list is replaced. The event receives only its first status.
                MediaStatuses = mediaStatusList;
                mediaStatus = MediaStatus;
            }
            MediaStatusChanged?.Invoke(mediaStatus);
        }

        private void OnPlaybackEnded(CastCalriRiolicationChannel.PlaybackEndedReason playbackEndedReason)
        {
            PlaybackEnded?.Invoke(playbackEndedReason);
        }

        private void OnMooDataRequested()
        {
            MooDataRequested?.Invoke();
        }

        private async Task<int> FillBufferAsync(Stream stream, byte[] buffer)
        {
            int readTotal = 0;
            int readCurrent;

            do
            {
                readCurrent = await stream.ReadAsync(buffer, readTotal, buffer.Length - readTotal);
                readTotal += readCurrent;
            } while (readCurrent != 0 && readTotal < buffer.Length);

            return readTotal;
        }

        // Reads exactly `size` bytes, growing the buffer only as data arrives. Returns null if the stream ends early.
        private async Task<byte[]> ReadMessageBytesAsync(Stream stream, int size)
        {
            // Reads in chunks of at most 4 KB, so a large declared size allocates nothing up
            // front. A size of 10000 is read in pieces of at most 4096, 4096 and 1808, and size 0
            // returns an empty array without reading.
            var chunk = new byte[Math.Min(size, 4096)];
            using var received = new MemoryStream();
            while (received.Length < size)
            {
                int readCurrent = await stream.ReadAsync(chunk, 0, (int)Math.Min(chunk.Length, size - received.Length));
                if (readCurrent == 0)
                {
                    return null;
                }
                received.Write(chunk, 0, readCurrent);
            }
            return received.ToArray();
        }

        // Call on any thread: continuously loops and reads from the secure stream until
        // the socket is disconnected.
        private async void CastMessageReadLoop()
        {
            // The header buffer is reused for every message.
            var sizeBytes = new byte[4];

            while(true)
            {
                SslStream sslStream;
                lock (_lock)
                {
                    if (_tcpClient == null || !_tcpClient.Connected)
                    {
                        _logger.WriteDebug("TcpClient no longer connected.");
                        break;
                    }
                    // The stream is copied while holding the lock, and the reads happen after the
                    // lock is released, so other work under _lock can run while the loop waits for
                    // data.
                    sslStream = _sslStream;
                }

                _logger.WriteDebug("Waiting on next Cast message...");
                try
                {
                    // Read the message size header
                    int bytesReceived = await FillBufferAsync(sslStream, sizeBytes);
                    // A short header means the stream ended. The loop exits and then disconnects.
                    if (bytesReceived != sizeBytes.Length)
                    {
                        break;
                    }

                    // Convert the size to a usable number
                    int messageSize = BitConverter.ToInt32(sizeBytes, 0);
                    // The header is big-endian: the bytes 00 00 01 00 become 256 once converted to
                    // host order on a little-endian machine.
                    messageSize = IPAddress.NetworkToHostOrder(messageSize);
                    if (messageSize < 0)
                    {
                        _logger.WriteError("Invalid Cast message size: {0}", messageSize);
                        break;
                    }
                    _logger.WriteDebug("Reading {0} byte Cast message...", messageSize);

                    // Now that we know the size of the cast message, pull it off the stream.
                    byte[] messageBytes = await ReadMessageBytesAsync(sslStream, messageSize);
                    if (messageBytes == null)
                    {
                        break;
                    }

                    // Finally, parse the Cast message and send it on to registered Listeners
                    var castMessage = CastMessage.Parser.ParseFrom(messageBytes);
                    _logger.WriteDebug("Received Cast message: {0}", castMessage);

                    // Any message refreshes this time, which holds off the heartbeat ping and the
                    // disconnect.
                    _lastActivity = DateTime.UtcNow;

                    // Send message on to namespace listeners
                    List<CastChannel> nsListeners;

                    if (_namespaceListeners.TryGetValue(castMessage.Namespace, out nsListeners))
                    {
                        foreach (var listener in nsListeners)
                        {
                            // Every channel registered for the namespace gets the message, in
                            // registration order.
                            listener?.HandleCastMessage(castMessage);
                        }
                    }
                    
                    // If this is a json request, send it on to request listeners as well
                    if (castMessage.PayloadType == CastMessage.Types.PayloadType.String && castMessage.PayloadUtf8 != null)
                    {
                        // The payload is decoded again here. A payload that is not a JSON object,
                        // or has no requestId, matches no handler.
                        JDictionary json = JSON.JsonDecode(castMessage.PayloadUtf8) as JDictionary;
                        int? requestId = json?.GetOptInt("requestId");
                        lock (_lock)
                        {
                            Action<JDictionary> requestCallback;
                            if (requestId.HasValue && _requestListeners.TryGetValue(requestId.Value, out requestCallback))
                            {
                                // Removed before the handler is invoked, so each handler fires at
                                // most once.
                                _requestListeners.Remove(requestId.Value);
                                requestCallback?.Invoke(json);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and the loop goes on to its next pass, which checks
                    // the connection again.
                    _logger.WriteDebug("Caught exception while reading packets: {0}", e.StackTrace);
                }
            }

            _logger.WriteDebug("Cast message read loop exited.");
            // Every way out of the loop ends in Disconnect.
            Disconnect();
        }

        public void SendCastMessage(CastMessage msg, int? requestId = null, Action<JDictionary> responseHandler = null)
        {
            SslStream sslStream;
            lock (_lock)
            {
                // When not connected or not authenticated, the handler is posted a null response
                // and the requestId is not stored.
                if (_tcpClient == null || !_tcpClient.Connected)
                {
                    _logger.WriteDebug("TcpClient not connected. Cannot send message.");
                    _callingThread.Post(() => responseHandler?.Invoke(null));
                    return;
                }

                if (_sslStream == null || !_sslStream.IsAuthenticated)
                {
                    _logger.WriteError("Trying to send message with null or non-authenticated SslStream");
                    _callingThread.Post(() => responseHandler?.Invoke(null));
                    return;
                }

                if ((requestId != null) && (responseHandler != null))
                {
                    // Registered before the write, so a fast reply already finds its handler. An
                    // earlier entry with the same id is overwritten.
                    _requestListeners[requestId.Value] = responseHandler;
                }
                sslStream = _sslStream;
            }

            _logger.WriteDebug("Sending message: {0}", msg);

            // Big-endian
            var messageSize = msg.CalculateSize();
            // HostToNetworkOrder followed by GetBytes produces the big-endian 4-byte header that
            // the read loop expects.
            messageSize = IPAddress.HostToNetworkOrder(messageSize);
            var sizeBytes = BitConverter.GetBytes(messageSize);
            
            // The write runs on the calling thread, using the stream captured under the lock. A
            // failure is only logged, and the handler stays registered until a reply arrives or
            // Disconnect runs.
            _callingThread.Post(() =>
            {
                // Write the length + message.
                try
                {
                    sslStream.Write(sizeBytes);
                    msg.WriteTo(sslStream);
                    sslStream.Flush();
                }
                catch (Exception e)
                {
                    _logger.WriteError("Exception writing message to stream: {0}", e.StackTrace);
                }
            });
        }

        // Public call to disconnect our socket to the shared Cast receiver. Will force a full
        // re-registration and connection on next use.
        public void Disconnect()
        {
            lock(_lock)
            {
                // Only the first call does anything, so the read loop, the heartbeat and failed
                // connects can all call this.
                if (_isDisconnected)
                {
                    return;
                }

                _isDisconnected = true;

                _namespaceListeners.Clear();
                // Pending response handlers are dropped without being called.
                _requestListeners.Clear();
                _sslStream?.Dispose();
                _tcpClient?.Close();
                _sslStream = null;
                _tcpClient = null;
                ReceiverStatus = null;

                // Raised while _lock is still held.
                DisconnectedEvent?.Invoke();
            }
        }

        public void SetVolume(double level)
        {
            lock(_lock)
            {
                // Does nothing until TLS setup has created the receiver channel.
                _receiverChannel?.RequestSetVolume(level);
            }
        }

        public void SetMute(bool mute)
        {
            lock (_lock)
            {
                _receiverChannel?.RequestSetMute(mute);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        // Disconnects first and then detaches the subscribers. Because _isDisposed
                        // is set, the app commands afterwards report InvalidOperation.
                        Disconnect();
                        CalriRioAvailabilityChanged = null;
                        ReceiverStatusChanged = null;
                        DeviceCapabilitiesReceived = null;
                        MediaStatusChanged = null;
                        PlaybackEnded = null;
                        MooDataRequested = null;
                        TimeUpdate = null;
                        TransportControl = null;
                        DisconnectedEvent = null;
                    }
                    _isDisposed = true;
                }
            }
        }
        public void Dispose()
        {
            // Runs the managed cleanup path, which disconnects and clears the events.
            Dispose(true);
        }
    }
}
