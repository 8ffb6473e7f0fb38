/*
 * Wraps CoreFoundation, CoreServices, dlopen/dlsym and sysctl calls for macOS in managed helpers.
 * The CF wrappers share one ownership rule: the IntPtr constructors retain unless retain is false,
 * and Dispose releases once and zeroes the pointer. A wrapper built with the default retain over a
 * Copy or Create result therefore needs a matching CFRelease, as GetAllKeys and ResourcePath do.
 * CFPreferences makes temporary CFStrings for each call and gets scope constants through Globals.
 * OSInfo caches Gestalt answers, HardwareInfo reads sysctl values, and PathTools goes from a POSIX
 * path to CFURL to FSRef and back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Base;

namespace OSXUtils
{
    public static class Globals
    {
	/// <summary>
	/// Holds dlopen handles keyed by the library name as passed in. Only non-zero handles are
	/// stored, so a failed load is attempted again on the next call.
	/// </summary>
	static Dictionary<string, IntPtr> _libs;

	[DllImport("libdl", EntryPoint="dlopen")]
	static extern IntPtr dlopen (string what, int mode);
	[DllImport("libdl", EntryPoint="dlsym")]
	static extern IntPtr dlsym (IntPtr what, string name);

	static IntPtr _LoadLib(string libname)
	{
	    if (_libs == null) _libs = new Dictionary<string,IntPtr>();
	    IntPtr v;
	    if (_libs.TryGetValue(libname, out v))
		return v;
	    else
	    {
		const int RTLD_LAZY = 1;
		const int RTLD_GLOBAL = 4;
		// The mode is 1 | 4 = 5, lazy binding with symbols made global. The name __Internal is
		// passed as null, which makes dlopen return a handle for the main program instead of
		// loading a file.
		IntPtr lib = dlopen (libname == "__Internal" ? null : libname, RTLD_LAZY | RTLD_GLOBAL);
		if (lib != IntPtr.Zero)
		    _libs[libname] = lib;
		return lib;
	    }
	}

	/// <summary>
	/// Returns the address of the symbol, not its value. It logs and returns zero when either the
	/// library or the symbol cannot be found.
	/// </summary>
	public static IntPtr Get(string libname, string varname)
	{
	    IntPtr lib = _LoadLib(libname);
	    
	    if (lib == IntPtr.Zero)
	    {
		Log.WriteInfo("Globals: dlopen '"+libname+"' failed.");
		return IntPtr.Zero;
	    }

	    IntPtr global = dlsym (lib, varname);
	    if (global == IntPtr.Zero)
	    {
		Log.WriteInfo("Globals: dlsym '"+varname+"' in library '"+libname+"' failed.");
	    }
	    return global;
	}

	/// <summary>
	/// Reads the one pointer stored at the symbol's address. CoreFoundation exports constants such
	/// as kCFPreferencesCurrentUser as variables holding a CFStringRef, so this yields the
	/// CFStringRef itself, which CFPreferences passes straight to CF calls. Zero is returned when
	/// the lookup fails.
	/// </summary>
	public static unsafe IntPtr GetPtr(string libname, string varname)
	{
	    IntPtr global = Get(libname, varname);
	    if (global == IntPtr.Zero) return global;
	    return new IntPtr(((IntPtr*)global.ToPointer() )[0]);
	}
	/// <summary>
	/// Reads a 32-bit int at the symbol's address. -1 is returned when the lookup fails, the same
	/// value a stored -1 would give.
	/// </summary>
	public static unsafe int GetInt32(string libname, string varname) // Untested.
	{
	    IntPtr global = Get(libname, varname);
	    if (global == IntPtr.Zero) return -1;
	    return ((int*)global.ToPointer())[0];
	}
	/// <summary>
	/// Follows the same pattern for an 8-byte double, again returning -1 when the lookup fails.
	/// </summary>
	public static unsafe double GetDouble(string libname, string varname) // Untested.
	{
	    IntPtr global = Get(libname, varname);
	    if (global == IntPtr.Zero) return -1;
	    return ((double*)global.ToPointer())[0];
	}
    }

    public static class FourCharCode
    {
	/// <summary>
	/// Packs four characters into one uint, first character in the highest byte. For example,
	/// "ABCD" gives 0x41&lt;&lt;24 | 0x42&lt;&lt;16 | 0x43&lt;&lt;8 | 0x44 = 0x41424344. A null
	/// argument, or any length other than 4, throws before packing.
	/// </summary>
	public static uint Get(string fourchars)
	{
	    if (fourchars == null)
		throw new ArgumentNullException ("fourchars");
	    if (fourchars.Length != 4)
		throw new ArgumentException ("fourchars must be exactly 4 characters.", "fourchars");

	    char c0 = fourchars [0];
	    uint c1 = fourchars [1];
	    uint c2 = fourchars [2];
	    uint c3 = fourchars [3];

	    return ((uint)c0 << 24) |
		   (uint)(c1 << 16) |
		   (uint)(c2 << 8) |
		   (uint)c3;
	}
    }

    // Helpers for CoreFoundation.
    
    public sealed class CFString : IDisposable
    {
	/// <summary>
	/// Holds the CFStringRef that Dispose releases. It is zero when the wrapper was built from a
	/// null string, and after Dispose.
	/// </summary>
	private IntPtr _nativeptr;
	
	/// <summary>
	/// Owns the reference returned by the create call, so no extra retain is taken.
	/// </summary>
	public CFString(string s)
	{
	    if (s != null)
		_nativeptr = CoreFoundation.CFStringCreateWithCString(
				    IntPtr.Zero, s,
				    CoreFoundation.kCFStringEncodingUTF8);
	    else
		_nativeptr = IntPtr.Zero;
	}
	
	public CFString(IntPtr nativeptr)
	    : this(nativeptr, true)
	{ }
	
	/// <summary>
	/// With retain true the wrapper takes its own reference, which suits pointers the caller does
	/// not own or will release itself. With retain false it adopts the caller's reference.
	/// </summary>
	public CFString(IntPtr nativeptr, bool retain)
	{
	    _nativeptr = nativeptr;
	    if (retain && _nativeptr != IntPtr.Zero)
		CoreFoundation.CFRetain (_nativeptr);
	}
	
	public IntPtr NativePointer { get { return _nativeptr; } }

	public override string ToString()
	{
	    // A wrapper over zero, as from a missing dictionary value, yields null instead of calling
	    // into CF.
	    if (_nativeptr == IntPtr.Zero) return null;
	    // The buffer gets one extra slot for the terminator. Length counts UTF-16 units, and each
	    // unit needs at most three UTF-8 bytes.
	    var len = CoreFoundation.CFStringGetLength (_nativeptr) * 3 + 1;
	    var buf = new StringBuilder((int)len);
	    CoreFoundation.CFStringGetCString (_nativeptr, buf, (uint)len, CoreFoundation.kCFStringEncodingUTF8);
	    return buf.ToString();
	}

	/// <summary>
	/// Zeroing the pointer makes a second Dispose do nothing.
	/// </summary>
	public void Dispose()
	{
	    if (_nativeptr != IntPtr.Zero)
		CoreFoundation.CFRelease (_nativeptr);
	    _nativeptr = IntPtr.Zero;
	}

	/// <summary>
	/// Produces text for any property list value by formatting it with "%@", so numbers, booleans
	/// and arrays all come back as a CFString description. A zero pointer gives a wrapper over zero
	/// whose ToString is null.
	/// </summary>
	public static CFString FromPropertyListObject(IntPtr cfpropertylistref)
	{
	    if (cfpropertylistref == IntPtr.Zero)
		return new CFString (IntPtr.Zero);

	    var fmt = new CFString ("%@");
	    var res = new CFString (CoreFoundation.CFStringCreateWithFormat (IntPtr.Zero, IntPtr.Zero, fmt.NativePointer, cfpropertylistref));
	    fmt.Dispose ();
	    return res;
	}
    }
    
    /// <summary>
    /// Acts as a live view over a CFArrayRef: Count and the indexer query the native array on every
    /// use. Enumeration walks indices 0 to Count-1 through the indexer.
    /// </summary>
    public sealed class CFArray : IEnumerable<IntPtr>, IDisposable
    {
	private IntPtr _nativeptr;
	
	public CFArray(IntPtr nativeptr)
	    : this(nativeptr, true)
	{ }
	
	public CFArray(IntPtr nativeptr, bool retain)
	{
	    _nativeptr = nativeptr;
	    if (retain && _nativeptr != IntPtr.Zero)
		CoreFoundation.CFRetain (_nativeptr);
	}
	
	public IntPtr NativePointer { get { return _nativeptr; } }
	
	public int Count { get { return (int)CoreFoundation.CFArrayGetCount (_nativeptr); } }
	public IntPtr this[int idx] { get { return CoreFoundation.CFArrayGetValueAtIndex (_nativeptr, (int)idx); } }

	IEnumerator<IntPtr> IEnumerable<IntPtr>.GetEnumerator()
	{
	    return new CFArrayEnumerator(this);
	}
	IEnumerator IEnumerable.GetEnumerator()
	{
	    return new CFArrayEnumerator(this);
	}

	public void Dispose()
	{
	    if (_nativeptr != IntPtr.Zero)
		CoreFoundation.CFRelease (_nativeptr);
	    _nativeptr = IntPtr.Zero;
	}
	
	/// <summary>
	/// Holds the wrapper itself and owns nothing, so its Dispose does nothing and the CFArray must
	/// stay undisposed while enumerating.
	/// </summary>
	class CFArrayEnumerator : IEnumerator<IntPtr>, IDisposable
	{
	    CFArray _array;
	    /// <summary>
	    /// Starts before the first element. MoveNext advances and then checks, so an empty array
	    /// ends on the first call with cur = 0.
	    /// </summary>
	    int cur = -1;
	    
	    public CFArrayEnumerator (CFArray array)
	    {
		_array = array;
	    }
	    
	    public bool MoveNext ()
	    {
		cur++;
		return cur < _array.Count;
	    }
	    
	    public void Reset ()
	    {
		cur = -1;
	    }
	    
	    IntPtr IEnumerator<IntPtr>.Current
	    {
		get {
		    return _array [cur];
		} 
	    }
	    
	    object IEnumerator.Current
	    {
		get {
		    return _array [cur];
		} 
	    }
	    
	    public void Dispose () { }
	}
    }
    
    public sealed class CFDictionary : IDisposable
    {
	private IntPtr _nativeptr;
	
	public CFDictionary(IntPtr nativeptr)
	    : this(nativeptr, true)
	{ }
	
	public CFDictionary(IntPtr nativeptr, bool retain)
	{
	    _nativeptr = nativeptr;
	    if (retain && _nativeptr != IntPtr.Zero)
		CoreFoundation.CFRetain (_nativeptr);
	}

	public IntPtr NativePointer { get { return _nativeptr; } }

	/// <summary>
	/// Builds a temporary CFString key and releases it after the lookup. The returned value is
	/// borrowed from the dictionary, not retained, and is zero for a missing key.
	/// </summary>
	public IntPtr ValueForKey (string key)
	{
	    using(var k = new CFString(key))
		return CoreFoundation.CFDictionaryGetValue (_nativeptr, k.NativePointer);
	}

	/// <summary>
	/// A missing key gives a zero pointer, which the wrapper turns into null. For a present value,
	/// the wrapper takes its own reference and then drops it.
	/// </summary>
	public String StringForKey (string key)
	{
	    using(var s = new CFString(ValueForKey(key)))
		return s.ToString();
	}

	public bool TryGetValue (string key, out IntPtr val)
	{
	    val = IntPtr.Zero;
	    using(var k = new CFString(key))
	    {
		// Checking ContainsKey first is what lets true mean the key exists, since the value lookup
		// alone returns zero for a missing key.
		if (CoreFoundation.CFDictionaryContainsKey (_nativeptr, k.NativePointer))
		{
		    val = CoreFoundation.CFDictionaryGetValue (_nativeptr, k.NativePointer);
		    return true;
		}
	    }
	    return false;
	}

	public bool TryGetString (string key, out string str)
	{
	    str = null;
	    IntPtr ptr;
	    if (TryGetValue (key, out ptr))
	    {
		using(var s = new CFString(ptr))
		    str = s.ToString();
		return true;
	    }
	    return false;
	}

	public bool ContainsKey (string key)
	{
	    using(var k = new CFString(key))
		return CoreFoundation.CFDictionaryContainsKey (_nativeptr, k.NativePointer);
	}
	
	public void Dispose()
	{
	    if (_nativeptr != IntPtr.Zero)
		CoreFoundation.CFRelease (_nativeptr);
	    _nativeptr = IntPtr.Zero;
	}
    }

    public sealed class CFBundle : IDisposable
    {
	private IntPtr _nativeptr;

	/// <summary>
	/// Returns the path to the .app (Content/Resources) bundle
	/// </summary>
	public static string MainBundlePath
	{
	    get
	    {
		using (var bundle = new CFBundle())
		{
		    var bpath = bundle.BundlePath;
		    // An ordinal match on a trailing "/Contents" drops that last component, so
		    // "/Apps/X.app/Contents" becomes "/Apps/X.app".
		    if(bpath.EndsWith("/Contents", StringComparison.Ordinal)) {
			bpath = Path.GetDirectoryName(bpath);
		    }
		    
		    return bpath;
		}
	    }
	}

	/// <summary>
	/// Returns the path to the .app(/Contents/MacOS) where resources are stored
	/// </summary>
	public static string MainBundleApplicationPath
	{
	    get
	    {
		using (var bundle = new CFBundle())
		{
		    return bundle.ApplicationPath;
		}
	    }
	}

	/// <summary>
	/// Returns the path to the Contents/Resources where resources are stored
	/// </summary>
	public static string MainBundleResourcePath
	{
	    get
	    {
		using (var bundle = new CFBundle())
		{
		    return bundle.ResourcePath;
		}
	    }
	}
	
	/// <summary>
	/// Retains the Get-rule pointer from CFBundleGetMainBundle, so Dispose can release it without
	/// dropping the bundle's own reference.
	/// </summary>
	private CFBundle()
	{
	    _nativeptr = CoreFoundation.CFBundleGetMainBundle();
	    CoreFoundation.CFRetain (_nativeptr);
	}

	public string BundlePath
	{
	    get
	    {
		// Goes two levels above the resources directory: "/Apps/X.app/Contents/Resources" gives
		// "/Apps/X.app". GetFullPath collapses the ".." parts.
		return Path.GetFullPath(Path.Combine(Path.Combine(ResourcePath, ".."), ".."));
	    }
	}

	public string ApplicationPath
	{
	    get
	    {
		// Goes one level above the resources directory, so the same example gives
		// "/Apps/X.app/Contents".
		return Path.GetFullPath(Path.Combine(ResourcePath, ".."));
	    }
	}
	
	public string ResourcePath
	{
	    get {
		// The URL is made absolute before converting it to a POSIX path. Each early return
		// releases exactly the objects copied so far, and all three copies are released before the
		// normal return.
		IntPtr relurlref = CoreFoundation.CFBundleCopyResourcesDirectoryURL(_nativeptr);
		if (relurlref == IntPtr.Zero) return null;
		IntPtr absurlref = CoreFoundation.CFURLCopyAbsoluteURL(relurlref);
		if (absurlref == IntPtr.Zero) { CoreFoundation.CFRelease (relurlref); return null; }
		IntPtr strptr = CoreFoundation.CFURLCopyFileSystemPath (absurlref, CoreFoundation.CFURLPathStyle.kCFURLPOSIXPathStyle);
		if (strptr == IntPtr.Zero) { CoreFoundation.CFRelease (absurlref); CoreFoundation.CFRelease (relurlref); return null; }
		String ret = null;
		// The wrapper takes its own reference and drops it on leaving the block. The copy's
		// reference is released just below.
		using (var str = new CFString(strptr)) {
		    ret = str.ToString();
		}
		CoreFoundation.CFRelease (strptr);
		CoreFoundation.CFRelease (absurlref);
		CoreFoundation.CFRelease (relurlref);
		return ret;
	    }
	}

	public void Dispose()
	{
	    if (_nativeptr != IntPtr.Zero)
		CoreFoundation.CFRelease (_nativeptr);
	    _nativeptr = IntPtr.Zero;
	}
    }

    public sealed class CFPreferences
    {
	/// <summary>
	/// AppIdentifier is the (com.whatever.appname) string used to identify the application. It must be in the form
	/// verisign.inverted.dns.name:application name
	/// </summary>
	public string AppIdentifier { get; private set; }

	/// <summary>
	/// A null or empty identifier throws before anything is stored. Otherwise the app's preferences
	/// are synchronized once.
	/// </summary>
	public CFPreferences (string appid)
	{
	    if (appid == null || appid == "")
		throw new ArgumentException();
	    AppIdentifier = appid;
	    Synchronize ();
	}

	/// <summary>
	/// Converts the identifier, key and value to temporary CFStrings for one call and releases them
	/// afterwards. A null val becomes a zero pointer, which CFPreferencesSetAppValue takes as
	/// removing the key. Nothing here writes to disk; Synchronize does that.
	/// </summary>
	public void SetString(string key, string val)
	{
	    var appid = new CFString (AppIdentifier);
	    var k = new CFString (key);
	    var v = new CFString (val);
	    CoreFoundation.CFPreferencesSetAppValue (k.NativePointer, v.NativePointer, appid.NativePointer);
	    v.Dispose ();
	    k.Dispose ();
	    appid.Dispose ();
	}
	
	public String GetString(string key)
	{
	    String result = null;
	    
	    var appid = new CFString (AppIdentifier);
	    var k = new CFString (key);
	    
	    // The copied value is owned here and released after conversion. Any property list type is
	    // turned into text through FromPropertyListObject, so a stored number comes back as its
	    // description.
	    var valref = CoreFoundation.CFPreferencesCopyAppValue (k.NativePointer, appid.NativePointer);
	    if (valref != IntPtr.Zero)
	    {
		var v = CFString.FromPropertyListObject (valref);
		result = v.ToString();
		v.Dispose();
		CoreFoundation.CFRelease (valref);
	    }
	    
	    k.Dispose ();
	    appid.Dispose ();

	    return result;
	}
	
	public IEnumerable<String> GetAllKeys()
	{
	    var keys = new List<String> ();
	    var appid = new CFString (AppIdentifier);
	    // Both scope constants are fetched as CFStringRefs through Globals.GetPtr from the
	    // CoreFoundation framework binary.
	    var cuser = Globals.GetPtr ("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation",
					"kCFPreferencesCurrentUser");
	    var anyhost = Globals.GetPtr ("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation",
					  "kCFPreferencesAnyHost");
	    var allkeysref = CoreFoundation.CFPreferencesCopyKeyList (appid.NativePointer, cuser, anyhost);
	    if (allkeysref != IntPtr.Zero)
	    {
	      // Built with the default retain over a Copy result, so two references exist here:
	      // Dispose drops one and the CFRelease below drops the copy's.
	      var ary = new CFArray (allkeysref);
	      foreach (var i in ary)
	      {
		// Zero entries are skipped, and every other key is added as its text description.
		if (i != IntPtr.Zero)
		{
		  var s = CFString.FromPropertyListObject (i);
		  keys.Add (s.ToString());
		  s.Dispose ();
		}
	      }
	      ary.Dispose ();
	      CoreFoundation.CFRelease (allkeysref);
	    }
	    appid.Dispose ();
	    return keys;
	}
	
	public void Synchronize()
	{
	    var k = new CFString (AppIdentifier);
	    CoreFoundation.CFPreferencesAppSynchronize (k.NativePointer);
	    k.Dispose ();
	}
	
	/// <summary>
	/// Does the same walk as GetAllKeys, over the application identifiers that have preferences for
	/// the current user on any host.
	/// </summary>
	public static IEnumerable<String> GetAllApps()
	{
	    var allapps = new List<String> ();
	    var cuser = Globals.GetPtr ("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation",
				      "kCFPreferencesCurrentUser");
	    var anyhost = Globals.GetPtr ("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation",
					"kCFPreferencesAnyHost");
	    var allkeysref = CoreFoundation.CFPreferencesCopyApplicationList (cuser, anyhost);
	    if (allkeysref != IntPtr.Zero)
	    {
		var ary = new CFArray (allkeysref);
		foreach (var i in ary)
		{
		    if (i != IntPtr.Zero)
		    {
			var s = CFString.FromPropertyListObject (i);
			allapps.Add (s.ToString());
			s.Dispose ();
		    }
		}
		ary.Dispose ();
		CoreFoundation.CFRelease (allkeysref);
	    }
	    return allapps;
	}
    }

    public sealed class CFData : IDisposable
    {
	private IntPtr _nativeptr;
	
	public CFData(IntPtr nativeptr)
	    : this(nativeptr, true)
	{ }
	
	public CFData(IntPtr nativeptr, bool retain)
	{
	    _nativeptr = nativeptr;
	    if (retain && _nativeptr != IntPtr.Zero)
		CoreFoundation.CFRetain (_nativeptr);
	}
	
	public IntPtr NativePointer { get { return _nativeptr; } }
	
	/// <summary>
	/// Reads the length first to size the managed array, then copies exactly that many bytes from
	/// the data's internal buffer.
	/// </summary>
	public byte[] GetAllBytes()
	{
	    int len = (int)CoreFoundation.CFDataGetLength (_nativeptr);
	    var bytes = new byte[len];
	    Marshal.Copy(CoreFoundation.CFDataGetBytePtr (_nativeptr), bytes, 0, len);
	    return bytes;
	}

	public void Dispose()
	{
	    if (_nativeptr != IntPtr.Zero)
		CoreFoundation.CFRelease (_nativeptr);
	    _nativeptr = IntPtr.Zero;
	}
    }

    public static class OSInfo
    {
	/// <summary>
	/// Each part is fetched once through Gestalt and cached in its nullable field. A failed Gestalt
	/// call returns 0 without caching, so the next read tries again.
	/// </summary>
	static string _version = null;
	static int? _major = null;
	static int? _minor = null;
	static int? _bugfix = null;
	
	public static string Version
	{
	    get {
		// Builds the string once from the three parts and keeps it, including any part that read
		// as 0 because its Gestalt call failed.
		if (_version == null)
		    _version = string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, BugFixVersion);
		return _version;
	    }
	}

	public static int MajorVersion
	{
	    get {
		if (_major == null)
		{
		    IntPtr result = IntPtr.Zero;
		    if (CoreServices.Gestalt (CoreServices.gestaltSystemVersionMajor, ref result) != 0)
			return 0;
		    _major = result.ToInt32 ();
		}
		return _major.Value;
	    }
	}

	public static int MinorVersion
	{
	    get {
		if (_minor == null)
		{
		    IntPtr result = IntPtr.Zero;
		    if (CoreServices.Gestalt (CoreServices.gestaltSystemVersionMinor, ref result) != 0)
			return 0;
		    _minor = result.ToInt32 ();
		}
		return _minor.Value;
	    }
	}

	public static int BugFixVersion
	{
	    get {
		if (_bugfix == null)
		{
		    IntPtr result = IntPtr.Zero;
		    if (CoreServices.Gestalt (CoreServices.gestaltSystemVersionBugFix, ref result) != 0)
			return 0;
		    _bugfix = result.ToInt32 ();
		}
		return _bugfix.Value;
	    }
	}
	
	/// <summary>
	/// Major decides unless equal, and then minor. On 10.9.5, (10, 8) is true because 9 &gt;= 8,
	/// while (11, 0) is false.
	/// </summary>
	public static bool VersionAtLeast (int maj, int min)
	{
	    return (MajorVersion > maj || ((MajorVersion == maj) && MinorVersion >= min));
	}

	/// <summary>
	/// The bug-fix part counts only when major and minor both match. On 10.9.5, (10, 9, 6) is false
	/// since 5 &lt; 6, while (10, 8, 9) is true on minor alone.
	/// </summary>
	public static bool VersionAtLeast (int maj, int min, int bugfix)
	{
	    return (MajorVersion > maj || 
		   ((MajorVersion == maj && MinorVersion > min)) ||
		    (MajorVersion == maj && MinorVersion == min && BugFixVersion >= bugfix));
	}
    }

    /// <summary>
    /// Hardware info helper methods sysctlbyname to read Mac environment. Be sure to check sysctl(8), sysctl(3),
    /// /usr/include/sys/sysctl.h and Apple sysctl(3) (sysctl_unix.c, kern_sysctl.c, sysctl_mib.c and net/radix.c) for details.
    /// </summary>
    public static class HardwareInfo
    {
	/// <summary>
	/// Passes oldvalp as a raw buffer address, which is used for the length query and for string
	/// reads.
	/// </summary>
	[DllImport("libc",
	 EntryPoint="sysctlbyname")]
	internal extern static int sysctlbyname(
	    [MarshalAs(UnmanagedType.LPStr)] string property,
	    IntPtr oldvalp, ref IntPtr oldlenp, IntPtr newp, IntPtr newlen);

	/// <summary>
	/// Binds the same C function, but passes the address of a pointer-sized managed slot, so a
	/// numeric value is written straight into an IntPtr.
	/// </summary>
	[DllImport("libc",
	 EntryPoint="sysctlbyname")]
	internal extern static int sysctlbyname(
	    [MarshalAs(UnmanagedType.LPStr)] string property,
	    ref IntPtr oldvalp, ref IntPtr oldlenp, IntPtr newp, IntPtr newlen);

	/// <summary>
	/// Returns the value of the given syscl name as a .NET string
	/// </summary>
	/// <param name="name">Name of record to query. Example "machdep.cpu.brand_string"</param>
	public static string GetSysctlString(string name) {

	    // len starts at the pointer size, but the first call passes no buffer, so sysctl only
	    // writes the needed length into len.
	    var len       = new IntPtr(IntPtr.Size);
	    int retVal    = 0;
	    
	    if((retVal = sysctlbyname(name,  IntPtr.Zero, ref len, IntPtr.Zero, IntPtr.Zero)) != 0) {
		Log.WriteWarning("could not receive length of {0}: rc:{1}", name, retVal);
		return null;
	    }

	    // The buffer sized by the first call is filled by the second. The finally block frees it
	    // on every path, including the failure return.
	    var buf        = Marshal.AllocHGlobal(len.ToInt32());
	    try {
		if((retVal = sysctlbyname(name,  buf, ref len, IntPtr.Zero, IntPtr.Zero)) != 0) {
		    Log.WriteWarning("could not receive body of {0}: rc:{1}", name, retVal);
		    return null;
		}

		// Reads up to the terminating NUL that sysctl string values carry.
		return Marshal.PtrToStringAnsi(buf);
	    }
	    finally {
		Marshal.FreeHGlobal(buf);
	    }
	}

	/// <summary>
	/// Returns the value of the given syscl name as a 64-bit integer
	/// </summary>
	/// <param name="name">Name of record to query. Example "hw.ncpu"</param>
	public static long GetSysctlInt(string name) {
	    // The value lands in a pointer-sized slot whose length is passed as IntPtr.Size. Because
	    // val starts at zero, on a little-endian machine a 4-byte value fills the low half and
	    // reads back unchanged; for example, an hw.ncpu of 8 gives 8.
	    var len    = new IntPtr(IntPtr.Size);
	    var val = IntPtr.Zero;
	    int retVal = 0;
	    if ((retVal = sysctlbyname (name, ref val, ref len, IntPtr.Zero, IntPtr.Zero)) != 0) {
		Log.WriteWarning ("could not receive length of {0}: rc:{1}", name, retVal);
		// -1 marks failure, so GetSysctlBool counts only positive values as true.
		return -1;
	    }

	    return val.ToInt64();
	}

	/// <summary>
	/// Returns the value of the given syscl name as a .NET boolean
	/// </summary>
	/// <param name="name">Name of record to query. Example "hw.optional.x86_64"</param>
	public static bool GetSysctlBool(string name) {
	    return GetSysctlInt(name) > 0;
	}
    }

    public static class PathTools
    {
	/// <summary>
	/// Returns path unchanged unless every step succeeds and the file really was an alias. In that
	/// case it returns the target's POSIX path, following chains of aliases because the second
	/// FSResolveAliasFile argument is true.
	/// </summary>
	public static string ResolveAlias(string path)
	{
	    var cfurL = IntPtr.Zero;
	    var cfurlResolved = IntPtr.Zero;
	    var cfstrResolved = IntPtr.Zero;
	    string resolved = path;

	    // The temporary CF string is released once the URL has been created from it.
	    using (var cfstr = new CFString (path))
		cfurL = CoreFoundation.CFURLCreateWithFileSystemPath (IntPtr.Zero, cfstr.NativePointer,
		    CoreFoundation.CFURLPathStyle.kCFURLPOSIXPathStyle, false);

	    try {
		if (cfurL != IntPtr.Zero) {
		    var fsref = new CoreServices.FSRef ();
		    bool targetIsFolder, wasAliased;
		    if (CoreFoundation.CFURLGetFSRef (cfurL, ref fsref) && CoreServices.FSResolveAliasFile (ref fsref, true, out targetIsFolder, out wasAliased) == 0 && wasAliased) {
			cfurlResolved = CoreFoundation.CFURLCreateFromFSRef (IntPtr.Zero, ref fsref);
			if (cfurlResolved != IntPtr.Zero) {
			    cfstrResolved = CoreFoundation.CFURLCopyFileSystemPath (cfurlResolved, CoreFoundation.CFURLPathStyle.kCFURLPOSIXPathStyle);
			    if (cfstrResolved != IntPtr.Zero)
				using (var cfstr = new CFString(cfstrResolved)) {
				resolved = cfstr.ToString ();
			    }
			}
		    }
		}
	    } finally {
		// Releases each native object created above, whichever step failed.
		if (cfurL != IntPtr.Zero) CoreFoundation.CFRelease (cfurL);
		if (cfurlResolved != IntPtr.Zero) CoreFoundation.CFRelease (cfurlResolved);
		if (cfstrResolved != IntPtr.Zero) CoreFoundation.CFRelease (cfstrResolved);
	    }

	    return resolved;
	}

	/// <summary>
	/// Converts the path to a CFURL and then an FSRef, and asks the catalog only for the volume
	/// reference. It returns the volume's URL as a string and returns null if any step fails. The
	/// finally block releases both URLs even on those early returns.
	/// </summary>
	public static string GetUrlForVolume(string path)
	{
	    IntPtr cfurL = IntPtr.Zero;
	    IntPtr volcfurl = IntPtr.Zero;

	    using (var cfstr = new CFString (path))
		cfurL = CoreFoundation.CFURLCreateWithFileSystemPath (IntPtr.Zero, cfstr.NativePointer,
		   CoreFoundation.CFURLPathStyle.kCFURLPOSIXPathStyle, false);

	    try {
		if (cfurL != IntPtr.Zero) {
		    var fsref = new CoreServices.FSRef ();
		    if (CoreFoundation.CFURLGetFSRef (cfurL, ref fsref)) {
			var cinfo = new CoreServices.FSCatalogInfo ();
			if (CoreServices.FSGetCatalogInfo (ref fsref, CoreServices.kFSCatInfoVolume, out cinfo, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
			    return null;
			if (CoreServices.FSCopyURLForVolume (cinfo.volume, out volcfurl) != 0)
			    return null;
			// CFURLGetString does not transfer ownership, so the wrapper retains the string and
			// its Dispose balances that. volcfurl itself is released in the finally block.
			using(var volcfstr = new CFString(CoreFoundation.CFURLGetString (volcfurl))) {
			    return volcfstr.ToString();
			}
		    }
		}
	    } finally {
		if (cfurL != IntPtr.Zero) CoreFoundation.CFRelease (cfurL);
		if (volcfurl != IntPtr.Zero) CoreFoundation.CFRelease (volcfurl);
	    }
	    return null;
	}
    }
}
