using Base;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Exceptions
{
	public class ExceptionInfo
	{
		public string Source { get; private set; }
		public Eldelin.Version Version { get; private set; }
		public string ExceptionType { get; private set; }
		public string Description { get; private set; }
		public string SystemInfo { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ExceptionInfo"/> class.
		/// </summary>
		/// <param name="source">e.g. "Net_Zalsabex", or "ApplicationCore"</param>
		/// <param name="vers">e.g. Debug.Version</param>
		/// <param name="extype">e.g. Eldelin.Type.ResourceException</param>
		/// <param name="desc">e.g. Eldelin.Exception.ResourceExceptionToString</param>
		public ExceptionInfo(string source, Eldelin.Version vers, string extype, string desc, string sysinfo)
		{
			ExceptionType = extype;
			Description = desc;
			Version = vers;
			Source = source;
			SystemInfo = sysinfo;
		}

		public ExceptionInfo(Exception objException, string prefix = null)
		{
			Source = Eldelin.Debug.AppName;
			Version = Eldelin.Debug.Version;
			SystemInfo = ExceptionUtils.SysInfoToString();

			try { ExceptionType = objException.GetType().FullName; }
			catch { ExceptionType = "UNKNOWN EXCEPTION TYPE"; }

			try { Description = ExceptionUtils.ExceptionToString ("", objException, prefix); }
			catch ( Exception ex ) { Description = "Error while generating exception string:\n" + ex.ToString (); }
		}

		public override string ToString ()
		{
			return SystemInfo + "\n" + Description;
		}
	}

	public static class UnhandledExceptionManager
	{
		private static IUnhandledExceptionManagerHooks _hooks = null;
		/// <summary>
		/// After five unhandled exceptions, including concurrent ones, the process exits with code
		/// 7 before running the handler.
		/// </summary>
		private static int _selfdestructcounter = 5;
		private static event UnhandledExceptionEventDelegate _handler;

		/// <summary>
		/// Wires up process-wide unhandled-exception hooks.
		/// </summary>
		static UnhandledExceptionManager()
		{
			try
			{
				AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
				TaskScheduler.UnobservedTaskException += (sender, e) => {
					try { Log.WriteWarning("unobserved task exception: " + e.Exception?.ToString()); } catch { }
				};
				// The platform runtime hook reports to the same handler; failures here are only
				// logged so type initialization never throws.
				PlatformToolsAccess.UnhandledExceptionPlatform.WatchRuntime(GenericExceptionHandler);
			}
			catch (Exception ex)
			{
				try { Log.WriteCritical("[unhandled-init] failed to wire OS-level hooks: " + ex); } catch { }
			}
		}

		// Empty no-op call forces the type initializer to run.
		public static void EnsureInitialized()
		{
		}
		
		/// <summary>
		/// Gets the hooks instance managing this handler
		/// </summary>
		public static IUnhandledExceptionManagerHooks Hooks
		{
			get { return _hooks; }
		}


		/// <summary>
		/// Initialize the UnhandledExceptionManager.
		/// You should do this as early in execution as possible (ideally at the top of main)
		/// </summary>
		/// <param name="hooks">if not null, a handler hook is registered that routes exceptions here</param>
		/// <param name="handler">catch handler</param>
		public static void Init( IUnhandledExceptionManagerHooks hooks, UnhandledExceptionEventDelegate handler )
		{
			ArgumentNullException.ThrowIfNull (handler, "handler");
			// Init may be called only once; a second call throws.
			if ( _handler != null ) {
				throw new InvalidOperationException( "already initialized" );
			}
			_hooks = hooks;
			_handler = handler;
			ExceptionUtils.GetParentAssembly();
			if( _hooks != null ) {
				_hooks.AddHandlerHook((Exception x) => {
					GenericExceptionHandler( x );
				});
			}
		}

		/// <summary>
		/// Handles exceptions raised through the AppDomain's UnhandledException event.
		/// </summary>
		private static void UnhandledExceptionHandler (object sender, UnhandledExceptionEventArgs args)
		{
			// The cast assumes the thrown object is an Exception.
			GenericExceptionHandler ( (Exception)args.ExceptionObject );
		}
		
		/// <summary>
		/// All unhandled exceptions will wind up here.
		/// </summary>
		/// <param name="objException">Object exception.</param>
		private static void GenericExceptionHandler (Exception objException )
		{
			// Counts every handler entry; reaching zero exits with code 7 without invoking the
			// handler.
			if (Interlocked.Decrement (ref _selfdestructcounter) <= 0) {
				Zalsabex.AppEnvironment.Exit (7);
			}
			try {
				if ( _handler != null ) {
					_handler.Invoke( objException, new ExceptionInfo(objException) );
				} else {
					try { Log.WriteException ("[unhandled/early]", objException); } catch { }
				}
			}
			catch ( Exception ex ) {
				Base.Log.WriteError ("** BAD **: Exception inside UnhandledException handler:\n" + ex.ToString());
			}
			// Every unhandled exception ends the process with code 6 once reported, even if the
			// handler itself threw.
			Zalsabex.AppEnvironment.Exit (6);
		}

	}
}
