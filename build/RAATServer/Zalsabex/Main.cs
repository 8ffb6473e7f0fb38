/*
 * Runs the RAAT server process: Go starts ev_go on a background thread, which creates the native
 * RAAT manager, advertises it once its discovery data is ready and then blocks in
 * RAAT__manager_run, while Go's own thread accepts loopback connections on RefCountPort. Those
 * connections act as a reference count: the process exits when the count falls back to zero, when
 * no client has connected ten seconds after start, or when the manager stops or fails. Network
 * reachability changes and system wake share one debounced refresh path. The RC and RAAT classes
 * declare the native raatmanager entry points and the marshalling they rely on.
 */
#pragma warning disable IDE1006 // inconsistent naming
#pragma warning disable CA1401 // P/Invoke method should not be visible
#pragma warning disable CA2101 // PInvoke char* arguments should specify marshalling
#pragma warning disable CA1069 // duplicate const values
#pragma warning disable CA1707 // underlines in identifiers

using Base;
using Zalsabex.BitsManagement;
using Eldelin;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zalsabex
{
	public class RAATServerApp
	{
		/// <summary>
		/// One-byte buffer shared by every connection's receive; its contents are never read, only
		/// the byte count returned matters.
		/// </summary>
		private static byte[] _buf = ( new byte[ 1 ] );
		/// <summary>
		/// Holding the delegate in a static field keeps it reachable, so the garbage collector does
		/// not free it while native code may still call it.
		/// </summary>
		private static RC.RC__LogEntryCallback callback = null;

		/// <summary>
		/// Guards _conns, the number of open reference-count connections; both incrementing and
		/// exit decisions happen under this lock.
		/// </summary>
		private static object _lock = new object();
		private static int    _conns = 0;

		private static IntPtr _manager = IntPtr.Zero;

		private const int RefreshDebounceMs = 1000;
		private static readonly SeqDebouncer _refreshDebouncer = new SeqDebouncer();

		/// <summary>
		/// Native log sink passed to RAAT__manager_new; copies the entry out of native memory and
		/// routes it by level, so levels outside 0 to 5 are dropped silently.
		/// </summary>
		private static void LogEntryCallback( IntPtr entryptr, IntPtr userdata )
		{
			RC.RC__LogEntry entry = Marshal.PtrToStructure<RC.RC__LogEntry>( entryptr );
			switch ( entry.level ) {
			case RC.RC__LOG_LEVEL_CRITICAL: Debug.WriteCritical( entry.message ); break;
			case RC.RC__LOG_LEVEL_ERROR:    Debug.WriteError(    entry.message ); break;
			case RC.RC__LOG_LEVEL_WARNING:  Debug.WriteWarning(  entry.message ); break;
			case RC.RC__LOG_LEVEL_INFO:     Debug.WriteInfo(     entry.message ); break;
			case RC.RC__LOG_LEVEL_TRACE:    Debug.WriteTrace(    entry.message ); break;
			case RC.RC__LOG_LEVEL_DEBUG:    Debug.WriteDebug(    entry.message ); break;
			}
		}

		private static NetworkReachability _netreachability;

		/// <summary>
		/// Does not return in normal use: the delegate is invoked synchronously, so this thread
		/// stays in the accept loop until the listener throws, and the finally block then exits
		/// with code 0.
		/// </summary>
		public static void Go( string[] argv ) {
			Debug.Init( "RAATServer" );

			new Thread( ev_go ) {
				IsBackground = true,
			}.Start();

			( new ThreadStart( delegate {
				try {
					TcpListener listener = new TcpListener( new LenientIPEndPoint( IPAddress.Loopback, RAATServer.RefCountPort ) );
					listener.Start();
					
					// Started only after the listener is bound, so clients can connect during the
					// auto-exit grace period.
					new Thread( ev_autoexit ) {
						IsBackground = true,
					}.Start();
					while ( true ) {
						Socket child = listener.AcceptSocket();
						lock ( _lock ) {
							_conns++;
						}
						// Each accepted socket counts as one reference until its read loop sees a
						// close or an error.
						ev_read( child );
					}
				}catch ( Exception ) {
					return;
				}finally {
					Exit( 0 );
				}
			} ) ).Invoke();
		}

		public static void Exit( int code ) {
			AppEnvironment.Exit( code );
		}

		/// <summary>
		/// Unless "noexit" is given on the command line, exits after ten seconds if no client has
		/// connected yet; once any connection has arrived, exit is left to unref.
		/// </summary>
		private static void ev_autoexit() {
			if ( CommandLine.Get( "noexit" ) == null ) {
				Thread.Sleep( 10000 );
				lock ( _lock ) {
					if ( _conns == 0 ) {
						Exit( 0 );
					}
				}
			}
		}

		/// <summary>
		/// Drops one reference and exits when the last one goes, for example two clients connect
		/// (count 2), one closes (1), the other closes (0) and the process ends.
		/// </summary>
		private static void unref() {
			lock ( _lock ) {
				if ( --_conns == 0 ) {
					Exit( 0 ); // At least for now, once the connection count has reached 0 and then becomes non-zero, we won't return to a 0 state.
				}
			}
		}

		/// <summary>
		/// Keeps one pending one-byte receive per socket; any data is ignored and the read is
		/// re-armed, so only end of stream (0 bytes) or an exception releases the reference.
		/// </summary>
		private static void ev_read( Socket child ) {
			child.BeginReceive( _buf, 0, 1, SocketFlags.None, ( IAsyncResult ar ) => {
				try {
					if ( child.EndReceive( ar ) == 0 ) {
						try {
							// Reference is dropped before closing, and each path calls unref at
							// most once per socket because the loop is not re-armed afterwards.
							unref();
							child.Close();
							child.Dispose();
						}catch ( Exception ) {
						}
					} else {
						ev_read( child );
					}
				}catch ( Exception ) {
					try {
						unref();
						child.Close();
						child.Dispose();
					}catch ( Exception ) {
					}
				}
			}, null);
		}

		/// <summary>
		/// Each trigger takes a new sequence number and schedules a one-second timer; the timer
		/// skips its work when the debouncer no longer reports that number as current, e.g.
		/// triggers at 0 ms and 300 ms mean the 1000 ms timer returns early and only the 1300 ms
		/// one refreshes.
		/// </summary>
		private static void RefreshDiscovery() {
			int seq = _refreshDebouncer.Next();
			CallingThread.Current.AddOneShotTimer( RefreshDebounceMs, () => {
				if ( !_refreshDebouncer.IsCurrent( seq ) ) {
					return;
				}
				Debug.WriteTrace( "[RAATServer] doing discovery refresh after debounce" );
				// Handle is checked before each native call because it is cleared once
				// RAAT__manager_run returns.
				if ( _manager != IntPtr.Zero ) {
					RAAT.RAAT__manager_refresh_discovery( _manager, true );
				}
				if ( _manager != IntPtr.Zero ) {
					RAAT.RAAT__manager_refresh_devices( _manager );
				}
			}, null );
		}

		private static void ev_reachability_changed( NetworkReachability r ) {
			Debug.WriteTrace( "[RAATServer] network reachability changed, refreshing discovery" );
			RefreshDiscovery();
		}

		private static void ev_didwake() {
			Debug.WriteTrace( "[RAATServer] woke from sleep, refreshing discovery" );
			RefreshDiscovery();
		}

		private static void ev_go() {
			RC.RC__suppress_crash_dialogs();

			// ensure we have a persistent unique_id
			Guid unique_id;
			{
				EldelinSettings r = new EldelinSettings( "unique_id" );
				// A stored id that fails to parse is replaced by a fresh one for this run, but the
				// setting is written only when none exists, so the unparsable value stays stored.
				if ( r.Exists ) {
					string s = r.String;
					try {
						unique_id = Guid.Parse( s );
					}catch ( Exception ) {
						unique_id = Guid.NewGuid(); // fallback
					}
				} else {
					unique_id = Guid.NewGuid();
				}
				if ( !r.Exists ) {
					try {
						r.String = unique_id.ToString();
					}catch ( Exception ) {
					}
				}
			}

			Bits.AddRequestPrefix( "zalsabex.base." );
			Bits.AddRequestPrefix( "zalsabex.internet_discovery." );
			Bits.AddRequestPrefix( "zalsabex.raatserver." );
			try {
				// Waits at most one second for the feature bits; a timeout or failure is ignored
				// and startup continues with what Bits already holds.
				Bits.Update().Wait( 1000 );
			}catch ( Exception ) {
			}

			Guid   machine_id   = MachineId.GetMachineId();
			string machine_name = AppEnvironment.MachineName + AppEnvironment.AppNameModifier;
			string os_version   = AppEnvironment.OSVersion;
			string vendor       = AppEnvironment.Vendor;
			string model        = AppEnvironment.Model;
			// A "serviceid" command-line value overrides the built-in service id; either one is
			// trimmed.
			string service_id   = ( CommandLine.Get( "serviceid" ) ?? RAATServer.ServiceId.ToString() ).Trim();

			Debug.WriteInfo( "[RAATServer] creating RAAT__manager" );
			Debug.WriteInfo( "[RAATServer]     appdata_dir  = {0}", AppEnvironment.GetLocalApplicationDataDirectory() );
			Debug.WriteInfo( "[RAATServer]     unique_id    = {0}", unique_id );
			Debug.WriteInfo( "[RAATServer]     machine_id   = {0}", machine_id );
			Debug.WriteInfo( "[RAATServer]     machine_name = {0}", machine_name );
			Debug.WriteInfo( "[RAATServer]     os_version   = {0}", os_version );
			Debug.WriteInfo( "[RAATServer]     vendor       = {0}", vendor );
			Debug.WriteInfo( "[RAATServer]     model        = {0}", model );
			Debug.WriteInfo( "[RAATServer]     service_id   = {0}", service_id );
			Debug.WriteInfo( "[RAATServer]     is_dev       = {0}", AppEnvironment.IsDevEnvironment );
			
			IntPtr alloc = IntPtr.Zero;

			callback = LogEntryCallback;
			// On success _manager receives the native handle used by every later RAAT call; on
			// failure the process exits with code 1.
			RC__Status result = RAAT.RAAT__manager_new( alloc, AppEnvironment.GetLocalApplicationDataDirectory(), unique_id.ToString(), machine_id.ToString(), machine_name, os_version, vendor, model, service_id, AppEnvironment.IsDevEnvironment, callback, IntPtr.Zero, out _manager );
			if ( result != RC__Status.RC__STATUS_SUCCESS ) {
				Debug.WriteCritical( "[RAATServer] failed to create manager: " + RC.RC__status_to_string( result ) );
				Exit( 1 );
			}

			_netreachability = NetworkReachability.Instance;
			_netreachability.ReachabilityChanged += ev_reachability_changed;
			SystemNotification.Instance.DidWake += ev_didwake;

			// Runs after 500 ms on the calling thread's timer; the discovery callback is invoked
			// once per key, and int.Parse throws on a non-numeric value.
			CallingThread.Current.AddOneShotTimer( 500L, () => {
				JDictionary protocolprops = new JDictionary();
				int tcp_port = 0;
				RAAT.RAAT__manager_get_discovery_data( _manager, ( key, val ) => {
					switch ( key ) {
					case "raat_version":      protocolprops["raatVersion"]     = val;             break; // string
					case "protocol_version":  protocolprops["protocolVersion"] = int.Parse( val ); break; // int
					case "config_version":    protocolprops["configVersion"]   = int.Parse( val ); break; // int
					case "tcp_port":          tcp_port                         = int.Parse( val ); break;
					}
				} );

				// A tcp_port still 0 means the manager reported no port, so neither the device nor
				// the service is registered.
				if ( tcp_port != 0 ) {
					ServiceRegistration r = ServiceManager.Registration;
					r.AddOrUpdateDevice( "raatserver/" + unique_id.ToString(), new string[] { "addr:__ADDR__" }, new JDictionary {
						{ "machineId",   machine_id   },
						{ "machineName", machine_name },
						{ "osVersion",   os_version   },
						{ "vendor",      vendor       },
						{ "model",       model        },
						{ "isDev",       AppEnvironment.IsDevEnvironment },
						{ "product",     Debug.Product },
					} );
					ServiceManager.Registration.AddOrUpdateService( "raatserver/" + unique_id.ToString(), "com.roonlabs.raatserver.tcp", new string[] { "tcp://" + "__LOCALADDR__" + ":" + tcp_port }, null, protocolprops );
				}

				// One extra refresh of devices, then discovery with network_change false, ten
				// seconds after registration; errors are swallowed so this thread cannot bring the
				// process down.
				new Thread( () => {
					try {
						Thread.Sleep( 10000 );
						Debug.WriteTrace( "[RAATServer] refreshing @ 10s" );
						if ( _manager != IntPtr.Zero ) {
							RAAT.RAAT__manager_refresh_devices( _manager );
						}
						if ( _manager != IntPtr.Zero ) {
							RAAT.RAAT__manager_refresh_discovery( _manager, false );
						}
					}catch ( Exception ) {
					}
				} ) {
					IsBackground = true,
				}.Start();
			}, null );

			JDictionary bits;
			// Falls back to an empty dictionary when the bit is missing, not a dictionary, or
			// null, so the manager always gets valid JSON.
			if ( !Bits.Get( "zalsabex.raatserver.raatmanager_json_bits" ).TryGetJDictionary( out bits ) || (object)bits == null ) {
				bits = new JDictionary();
			}
			string  one_lined_bits = bits.ToOneLine();
			RAAT.RAAT__manager_set_bits( _manager, one_lined_bits );

			Debug.WriteInfo( "[RAATServer] running RAAT__manager" );
			// Blocks until the manager stops; a non-success status exits with code 1, otherwise
			// the process exits with code 0.
			result = RAAT.RAAT__manager_run( _manager );
			if ( result != RC__Status.RC__STATUS_SUCCESS ) {
				Debug.WriteCritical( "[RAATServer] failed to run manager: " + RC.RC__status_to_string( result ) );
				Exit( 1 );
			}
			_manager = IntPtr.Zero;

			Debug.WriteInfo( "[RAATServer] RAAT__manager_run returned cleanly. Exiting" );
			Exit( 0 );
			return;
		}
	}
}

namespace Zalsabex {
	internal static class RC {

		/// <summary>
		/// Level numbers compared against RC__LogEntry.level in LogEntryCallback.
		/// </summary>
		public const int RC__LOG_LEVEL_CRITICAL = 0;
		public const int RC__LOG_LEVEL_ERROR    = 1;
		public const int RC__LOG_LEVEL_WARNING  = 2;
		public const int RC__LOG_LEVEL_INFO     = 3;
		public const int RC__LOG_LEVEL_TRACE    = 4;
		public const int RC__LOG_LEVEL_DEBUG    = 5;

		/// <summary>
		/// Field order and types must match the native log entry layout, because it is read with
		/// Marshal.PtrToStructure.
		/// </summary>
		public struct RC__LogEntry {
			public int  seq;
			public int  level;
			public long time;
			public IntPtr message_ptr;
			/// <summary>
			/// Decoded on each read, so it is only meaningful while message_ptr still points to
			/// live native memory, as during the log callback.
			/// </summary>
			public string message { get { return GetUTF8CString( message_ptr ); } }
		}

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void RC__LogEntryCallback( IntPtr entry, IntPtr userdata );

		[DllImport( "raatmanager", EntryPoint = "RC__status_to_string", CallingConvention = CallingConvention.Cdecl )]
		private static extern IntPtr RC__status_to_string_( RC__Status status );
		[DllImport( "raatmanager", EntryPoint = "RC__suppress_crash_dialogs", CallingConvention = CallingConvention.Cdecl )]
		public static extern void RC__suppress_crash_dialogs();
		[DllImport( "raatmanager", EntryPoint = "RC__set_crash_flush_path", CallingConvention = CallingConvention.Cdecl )]
		public static extern int  RC__set_crash_flush_path( [MarshalAs( UnmanagedType.LPUTF8Str )] string path );

		/// <summary>
		/// Scans for the terminating zero byte to get the length, copies that many bytes and
		/// decodes them as UTF-8; for bytes 68 69 0 the length is 2 and the result is "hi". A zero
		/// pointer yields null.
		/// </summary>
		internal static unsafe string GetUTF8CString( IntPtr ptr ) {
			if ( ptr == IntPtr.Zero ) {
				return null;
			}
			byte* buf = ( byte* ) ptr;
			byte* end;
			for ( end = buf; *end != 0; ++end ) {
			}
			int length = ( int ) ( end - buf );
			var bytes = new byte[length];
			Marshal.Copy( ptr, bytes, 0, length );
			return System.Text.Encoding.UTF8.GetString( bytes );
		}

		public static string RC__status_to_string( RC__Status status ) {
			return GetUTF8CString( RC__status_to_string_( status ) );
		}
	}


	/// <summary>
	/// Numeric values must match the status codes returned by the native library.
	/// </summary>
	public enum RC__Status {
		RC__STATUS_SUCCESS                 = 0,
		RC__STATUS_UNEXPECTED_ERROR        = 1,
		RC__STATUS_OUT_OF_MEMORY           = 2,
		RC__STATUS_NOT_IMPLEMENTED         = 3,
		RC__STATUS_NOT_SUPPORTED           = 4,
		RC__STATUS_INVALID_ARGUMENT        = 5,
		RC__STATUS_CANCELED                = 6,
	}


	internal static class RAAT {

		/// <summary>
		/// appdata_dir is passed as UTF-16 while the other strings use the ANSI code page, and
		/// is_dev is marshalled as a single byte.
		/// </summary>
		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern RC__Status RAAT__manager_new(
			                                                                             IntPtr         alloc,
			[In]     [MarshalAs( UnmanagedType.LPWStr )]                                 string         appdata_dir,           /* AppEnvironment.GetLocalApplicationDataDirectory() */
			[In]     [MarshalAs( UnmanagedType.LPStr  )]                                 string         unique_id,             /* uuid */
			[In]     [MarshalAs( UnmanagedType.LPStr  )]                                 string         machine_id,            /* uuid */
			[In]     [MarshalAs( UnmanagedType.LPStr  )]                                 string         machine_name,          /* MachineName */
			[In]     [MarshalAs( UnmanagedType.LPStr  )]                                 string         os_version,            /* OSVersion */
			[In]     [MarshalAs( UnmanagedType.LPStr  )]                                 string         vendor,                /* Vendor */
			[In]     [MarshalAs( UnmanagedType.LPStr  )]                                 string         model,                 /* Model */
			[In]     [MarshalAs( UnmanagedType.LPStr  )]                                 string         service_id,            /* Service ID */
			[In]     [MarshalAs( UnmanagedType.U1     )]                                 bool           is_dev,                /* AppEnvironment.IsDevEnvironment */
			[In]                                                                         RC.RC__LogEntryCallback cb_log,
			[In]                                                                         IntPtr         cb_log_userdata,
			[Out]                                                                        out IntPtr     self
		);

		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern RC__Status RAAT__manager_run(
			IntPtr self
		);

		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern RC__Status RAAT__manager_stop(
			IntPtr self
		);

		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern void RAAT__manager_refresh_discovery(
			IntPtr self,
			[MarshalAs( UnmanagedType.U1 )] bool network_change /* true if this refresh was triggered by a network change or wake */
		);

		/// <summary>
		/// Callback used by RAAT__manager_get_discovery_data to report each key and value pair.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void RAAT__DiscoveryDataCallback( string key, string value );
		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern void RAAT__manager_get_discovery_data(
			IntPtr self,
			RAAT__DiscoveryDataCallback cb
		);

		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern void RAAT__manager_refresh_devices(
			IntPtr self
		);

		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern void RAAT__manager_delete(
			IntPtr self
		);

		/// <summary>
		/// json_str is expected to be the one-line JSON built from the raatmanager_json_bits
		/// feature bit.
		/// </summary>
		[DllImport( "raatmanager", CallingConvention = CallingConvention.Cdecl )]
		public static extern void RAAT__manager_set_bits(
			IntPtr self,
			[MarshalAs( UnmanagedType.LPStr )] string json_str
		);

	}
}
