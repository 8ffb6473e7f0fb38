/*
 * Exposes client services on the root object to the Broo layer: lookup and change hooks for Bits,
 * debug triggers for crashes, logging and memory growth, string helpers, background image loading,
 * a server-mode flag, and mapping of broker file entries to a provider, directory and file name.
 * The Quill API members share the persisted settings "quill_api_port", "quill_api_enabled" and
 * "quill_api_token", the engine's live API state, and _lastQuillBindError. All API starts go
 * through StartApiOnPort, and every setter ends in RootBase.NotifyChanged so bound properties
 * re-read. The asynchronous loaders capture CallingThread.Current before leaving the thread and
 * post their callbacks back to it.
 */
using Base;
using Zendazo;
using Zendazo.Api;
using QuameRio;
using Meltelio;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using Zalsabex.Models;
using Zalsabex.Search.Utils;
using Eldelin;
using Eldelin.SOOD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Eldelin.Client {
	public abstract partial class RootBase {

		public void method_update_bits()
		{
			// Forget is called on the returned task instead of awaiting it, so this returns before
			// the update finishes.
			Eldelin.Bits.Update().Forget();
		}
		public class BitWrapper
		{
			public Bit constmethod_get( string name ) => Eldelin.Bits.Get( name );

		}

		/// <summary>
		/// The Bit's Name and IsSet are exposed as name and is_set, and each static method below
		/// takes the Bit as its first argument.
		/// </summary>
		[Zendazo.Extension( typeof(Bit) )]
		[Zendazo.ExposeProperty( "name", "Name" )]
		[Zendazo.ExposeProperty( "is_set", "IsSet" )]

public static class brooexposure_Bit {

			public static object constmethod_get( Bit bit, object defval )
			{
				return bit.GetObject( defval );
			}
			/// <summary>
			/// Each call adds another handler, so registering the same cb twice makes it run twice
			/// per change.
			/// </summary>
			public static void method_on_changed(Bit bit, Action<Bit> cb)
			{
				bit.Changed += cb;
			}

}
		

	/// <summary>
	/// Both values come from the engine's live state rather than from settings, so they show what
	/// is actually bound.
	/// </summary>
	public bool property_api_running => _engine.IsApiRunning();

		public int property_api_port => _engine.GetApiPort();

		// Quill API port + enable/disable + token, each exposed as Broo
		// properties so toggle, port-change, and token-rotation bind two-way.
		private int ResolveQuillApiPort() {
			// Stored "8080" gives 8080. A missing value, "abc", "0" or "70000" falls back to
			// DEFAULT_QUILL_API_PORT.
			var stored = Eldelin.Client.Settings.Get("quill_api_port");
			return int.TryParse(stored, out var p) && p > 0 && p < 65536
				? p
				: DEFAULT_QUILL_API_PORT;
		}

		public int property_quill_api_port {
			get => ResolveQuillApiPort();
			set {
				// Out-of-range values only record an error and notify. Nothing is persisted and
				// the running API is untouched.
				if (value <= 0 || value >= 65536) {
					_lastQuillBindError = $"Invalid port {value} — must be 1..65535";
					RootBase.NotifyChanged( this );
					return;
				}
				// Persist first so a rejected runtime restart still has the
				// user's choice on the next attempt. Default port = remove
				// the setting (no need to disk-litter defaults).
				if (value == DEFAULT_QUILL_API_PORT)
					Eldelin.Client.Settings.Remove("quill_api_port");
				else
					Eldelin.Client.Settings.Set("quill_api_port", value.ToString());
				// Notify before the restart below so the customer layer
				// re-reads the stored port.
				RootBase.NotifyChanged( this );
				// If already running, restart on the new port so the change
				// takes effect without forcing the user to also cycle the
				// enable toggle.
				if (_engine.IsApiRunning() && _engine.GetApiPort() != value) {
					// If StartApiOnPort fails here, the API stays stopped while the new port
					// remains stored and the error is recorded.
					Base.Log.WriteInfo("[client/quill-api] port changed — restarting API on :{0}", value);
					_engine.StopApi();
					StartApiOnPort(value);
				}
			}
		}
		public string property_quill_api_bind_error {
			get {
				// Two sources:
				//   1) Failures recorded by StartApiOnPort — most specific.
				//   2) The engine's own last API error.
				if (!string.IsNullOrEmpty(_lastQuillBindError)) return _lastQuillBindError;
				// A recorded StartApiOnPort error always wins. A null engine error is returned as
				// "".
				var native = _engine.GetLastApiError();
				return string.IsNullOrEmpty(native) ? "" : native;
			}
		}

		// Returns true on success, false on bind failure (sets _lastQuillBindError
		// for the Setting Panel read row + RootBase.NotifyChanged so the
		// customer layer picks up the message).
		private bool StartApiOnPort(int port) {
			// Checking availability before InitApi gives a specific message for a port conflict
			// instead of whatever the engine reports.
			if (!_engine.IsApiPortAvailable(port)) {
				_lastQuillBindError = $"Port {port} is already in use by another process. Pick a different port or close the other process.";
				Base.Log.WriteWarning("[client/quill-api] {0}", _lastQuillBindError);
				RootBase.NotifyChanged( this );
				return false;
			}
			var storedToken = Eldelin.Client.Settings.Get("quill_api_token");
			Base.Log.WriteInfo("[client/quill-api] starting API on :{0} (token: {1})",
				port,
				string.IsNullOrEmpty(storedToken) ? "auto-generated GUID" : "from settings");
			_engine.InitApi(port, false, string.IsNullOrEmpty(storedToken) ? null : storedToken);
			// Success is judged by IsApiRunning after the call, not by anything InitApi returns.
			if (!_engine.IsApiRunning()) {
				// The fallback text is used only when the engine reports null.
				_lastQuillBindError = _engine.GetLastApiError()
					?? $"InitApi failed for port {port} without a clear reason";
				Base.Log.WriteWarning("[client/quill-api] {0}", _lastQuillBindError);
				RootBase.NotifyChanged( this );
				return false;
			}
			// Clearing on success lets the getter fall through to the engine's own error.
			_lastQuillBindError = "";
			RootBase.NotifyChanged( this );
			return true;
		}

		public bool property_quill_api_enabled {
			get => Eldelin.Client.Settings.Get("quill_api_enabled") == "1";
			set {
				// Running is sampled once, so both branches act on the state before this call.
				var running = _engine.IsApiRunning();
				if (value) {
					if (!running) {
						// Only persist quill_api_enabled=1 when StartApiOnPort
						// succeeds, so a bind failure doesn't leave it stale.
						var port = ResolveQuillApiPort();
						if (StartApiOnPort(port)) {
							Eldelin.Client.Settings.Set("quill_api_enabled", "1");
						}
					} else {
						// Already running — just persist key; no-op otherwise.
						Eldelin.Client.Settings.Set("quill_api_enabled", "1");
						Base.Log.WriteInfo("[client/quill-api] enable click but API already running on :{0} — no-op", _engine.GetApiPort());
					}
				} else {
					// The stored flag is removed whether or not the API was running.
					Eldelin.Client.Settings.Remove("quill_api_enabled");
					// Only stop the API when it is actually running; otherwise
					// just log the no-op.
					if (running) {
						Base.Log.WriteInfo("[client/quill-api] disabling — stopping API on :{0}", _engine.GetApiPort());
						_engine.StopApi();
					} else {
						Base.Log.WriteInfo("[client/quill-api] disable click but API was not running — no-op");
					}
					// Disabling also drops any earlier bind-failure message.
					_lastQuillBindError = "";
				}
				// This runs on every path, so enabling notifies twice when StartApiOnPort is
				// reached.
				RootBase.NotifyChanged( this );
			}
		}

		public string property_quill_api_token {
			get => Eldelin.Client.Settings.Get("quill_api_token") ?? "";
			set {
				// empty clears the stored token; the next start then passes
				// null and the engine generates a fresh one.
				if (string.IsNullOrEmpty(value))
					Eldelin.Client.Settings.Remove("quill_api_token");
				else
					Eldelin.Client.Settings.Set("quill_api_token", value);
				RootBase.NotifyChanged( this );
				// If already running, rebind with the new token so the next
				// request uses it.
				if (_engine.IsApiRunning()) {
					// The restart reuses the port currently bound, not the stored setting.
					var port = _engine.GetApiPort();
					Base.Log.WriteInfo("[client/quill-api] token changed — restarting API on :{0}", port);
					_engine.StopApi();
					StartApiOnPort(port);
				}
			}
		}
		
		public void method_debug_managed_crash()
		{
			// The context is captured here, on the caller's thread, because CallingThread.Current
			// on the pool thread would be a different one.
			var cx = CallingThread.Current;

			ThreadPool.QueueUserWorkItem(o =>
			{
				Thread.Sleep(200);
				// After about 200 ms the throw runs on the captured context rather than on the
				// pool thread, so the calling method has already returned.
				cx.Post( () => {
					throw new Exception("MANAGED CRASH TRIGGERED BY USER");
				} );
			});
		}

		public void method_debug_native_crash()
		{
			var cx = CallingThread.Current;

			ThreadPool.QueueUserWorkItem(o =>
			{
				Thread.Sleep(200);
				cx.Post( () => Eldelin.Utils.NativeCrash());
			});
		}

		public void method_debug_log_1000(int n)
		{
			// n-- > 0 runs n times with prefixes n-1 down to 0. Zero or a negative n logs nothing.
			while(n-->0)
				Base.Log.WriteWarning(n+": " + new string('A', 1000));
		}

		public void method_debug_writecriticals(int n)
		{
			while(n-->0)
				Base.Log.WriteCritical(n+": WRITING CRITICAL TRIGGERD BY USER");
		}
		
		public void method_debug_writeexceptions(int n)
		{
			while(n-->0)
				Base.Log.WriteException(n+": WRITING EXCEPTION TRIGGERD BY USER", new System.Exception("USER TRIGGERED EXCEPTION"));
		}

		public void method_debug_alloc_managed_memory(int n)
		{
			// i++ < n allocates exactly n blocks of 1 MiB each.
			int i=0;
			while(i++<n)
			{
				byte[] mem = new byte[1048576];
				int j=0;
				// Every byte is written so the memory is really touched, and the reference kept in
				// _leaks stops the collector from reclaiming it.
				while(j<mem.Length)
					mem[j++]=(byte)'f';
				_leaks.Add(mem);
			}
		}
		
		public void method_debug_alloc_unmanaged_memory(int n)
		{
			int i=0;
			// Each iteration asks the native side for 1048576 bytes, which is 1 MiB.
			while(i++<n)
				Utils.NativeAllocAndLeak( 1048576 );
	    }

		/// <summary>
		/// "a\r\n\r\nb" becomes "a\n\nb" and then "a\nb". A null input returns null.
		/// </summary>
		public string constmethod_strip_blank_lines( string s ) 
			=> s?.Replace( "\r\n", "\n" )
				 .Replace( "\n\n", "\n" );

		/// <summary>
		/// "a\r\nb  c" becomes "a b c".
		/// </summary>
		public string constmethod_shrink_whitespace( string s ) 
			=> s?.Replace( "\r\n", " " )
				 .Replace( "\n", " " )
				 .Replace( "  ", " " );

		public void method_load_profile_photo_file_spec( string path, Action<ImageSpec> cb )
		{
			var cx = CallingThread.Current;
			// Decoding and scaling run on the thread pool, and only the callback returns to the
			// captured context.
			ThreadPool.QueueUserWorkItem(delegate {
				try {
					using( var bitmap = Bitmap.FromFile( path, 256, 256 ) ) {
						bitmap.ScaleFillBox( 256, 256, true );

						var bis = new BitmapImageSpec( bitmap );
						cx.Post( () => cb( bis ) );
					}
				}
				catch {
					cx.Post( () => cb( null ) );
				}
			});
		}

		public void method_load_image( object location /*Zalsabex.Broker.Api.FileSystemEntry or string !*/, Action<Zalsabex.Broker.Api.Image> cb)
		{
			var cx = CallingThread.Current;
			
			if(location==null)
			{
				Debug.WriteWarning("can not load null image location");
				// Even the null case answers through Post, so cb never runs inside this call.
				cx.Post( () => cb(default(Zalsabex.Broker.Api.Image))  );
				return;
			}
			
			// Wrong types throw synchronously to the caller, before any background work starts.
			if( !(location is Zalsabex.Broker.Api.FileSystemEntry) && !(location is string) )
				throw new System.Exception("invalid location object type passed into load_image() from broo: " + location.GetType().ToString());
			
			System.Threading.Tasks.Task.Run( async () => 
			{
			try {
				(Zalsabex.FileSystem.IFileSystemProvider fsprov, Zalsabex.FileSystem.IFileSystemDir dir, string filename) = 
					await (location is Zalsabex.Broker.Api.FileSystemEntry entry ? entry.GetAttachedFSPathAsync() :
						                                                       this.GetCoreFSPathAsync( (string)location ));

				var image = await this.GetImageAsync( fsprov, dir, filename, false, new Zalsabex.Broker.Api.ImageOptions() { PreferExisting = false} );
				
				// A null image, a successful load and an exception each post one result, with
				// default for the failures.
				if( image == null ) {
					Debug.WriteWarning("could not load image at "+location);
					cx.Post( () => cb(default(Zalsabex.Broker.Api.Image)) );
				} else {
					cx.Post( () => cb(image) );
				}
			} catch( System.Exception ex ) {
				Debug.WriteWarning("could not load image at "+location+": "+ex.Message);
				cx.Post( () => cb(default(Zalsabex.Broker.Api.Image)) );
			}
			});
		}

		public bool ServerMode
		{
			get { return _servermode; }
			set { 
				// The event fires only on a real change, so assigning the current value raises
				// nothing.
				if (value != _servermode) {
					_servermode = value; 
					if (ServerModeChanged != null)
						ServerModeChanged();
				}
			}
		}
		public event Action ServerModeChanged;

		public Tuple<Zalsabex.FileSystem.IFileSystemProvider, Zalsabex.FileSystem.IFileSystemDir, string> GetFSPath( object location )
		{
			var remotefsentry = location as Zalsabex.Broker.Api.FileSystemEntry;
			
			// Anything that is not a FileSystemEntry, including null, yields null.
			if( remotefsentry == null )
				return null;
			
			// Entries on the local broker resolve directly, while entries on other brokers go
			// through a RemoteBrokerFileSystemProvider for their volume.
			if( remotefsentry.Drive.BrokerId == LocalBroker.BrokerId ) {
				return ((IHackAttachedFSEntry)remotefsentry).GetAttachedFSPath();
			} else {
				var fsprov = new RemoteBrokerFileSystemProvider(this, remotefsentry.Drive.VolumeId ) as IFileSystemProvider;
				
				// is this a directory? can't always tell because Query's don't tell us this info directly
				if( remotefsentry.DisplayPath.EndsWith('/') || remotefsentry.DisplayPath.EndsWith('\\') ) {
					// A trailing slash or backslash marks a directory, and the file name is
					// returned as null.
					using( var fssvc = fsprov.Use("RootBase.GetFSPath") ) {
						var dir = fssvc.GetDir( remotefsentry.DisplayPath );
						return Tuple.Create(fsprov, dir, default(string));
					}
				} else {
					var file = System.IO.Path.GetFileName( remotefsentry.DisplayPath );
					using( var fssvc = fsprov.Use("RootBase.GetFSPath") ) {
						// For "/music/a/b.flac" the file is "b.flac". The substring "/music/a/" is
						// trimmed to "/music/a" for GetDir.
						var dir = fssvc.GetDir( remotefsentry.DisplayPath.Substring(0,remotefsentry.DisplayPath.Length-file.Length).TrimEnd('/','\\') );
						return Tuple.Create(fsprov, dir, file);
					}
				}
			}
		}

		/// <summary>
		/// A plain data holder in which each property_ member mirrors its settable property so the
		/// Broo layer can read it.
		/// </summary>
		public class DiscoveredZalsabexBox {

			public string IP { get; set; }
			
			public string	property_ip	=> IP;
			
			public int	WebPort	{ get; set; }
			
			public int	property_web_port => WebPort;
			
			public string	Version	{ get; set; }
			
			public string property_version => Version;

			public string	Vendor	{ get; set; }
			
			public string	property_vendor=> Vendor;

			public string	Model	{ get; set; }
			
			public string	property_model=> Model;

			public string	Serial	{ get; set; }
			
			public string	property_serial=> Serial;

			public bool IsInternetDiscovery { get; set; }
			
			public bool property_is_internet_discovery => IsInternetDiscovery;
		}
		
		static Guid ZalsabexBoxDiscoveryServiceId = new Guid("ECB37AFA-665F-4693-9FBA-54823B6F1FF1");
	}
}
