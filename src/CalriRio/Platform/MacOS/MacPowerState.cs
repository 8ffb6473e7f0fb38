/*
 * Reports whether the Mac runs on AC or battery power, and keeps the system from idle-sleeping on
 * request. Watch writes the current plug state into the report, then adds an IOKit power-source
 * run loop source whose callback re-checks the state and passes it to OnChanged. _CheckIsPluggedIn
 * walks the power source list and reads each source's "Power Source State". PreventIdleSleep
 * creates a no-idle-sleep assertion and keeps its id in _sleeptoken, which a later call with
 * prevent false releases.
 */
using System;
using Zalsabex;
using Zalsabex.Platform.Abstractions;
using System.Runtime.InteropServices;
using OSXUtils;
using System.Runtime.CompilerServices;

namespace CalriRio.Platform.MacOS
{
	public sealed class MacPowerState : IPowerState
	{
	const string kIOPMAssertionTypeNoIdleSleep		= "NoIdleSleepAssertion";			/* WAKE */
	const uint kIOPMAssertionLevelOn                =  255;  

	const int kIOReturnSuccess = 0;

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
    static extern int IOPMAssertionCreateWithName(IntPtr type, UInt32 level, IntPtr name, out UInt32 id );
    
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
    static extern int IOPMAssertionRelease(UInt32 id);

    /// <summary>
    /// Held in a field so the callback delegate stays reachable for as long as the native run loop
    /// source can call it.
    /// </summary>
    IOKit.IOPowerSourceCallbackType _delegate;

	public void Watch(IPowerStateReport report)
	{
	report.IsPluggedIn = _CheckIsPluggedIn();
        _delegate = new IOKit.IOPowerSourceCallbackType((d) => {
            report.OnChanged(_CheckIsPluggedIn());
        });
        CoreFoundation.CFRunLoopAddSource(RunLoopHelper.GetRunLoop(),IOKit.IOPSNotificationCreateRunLoopSource(_delegate, IntPtr.Zero), CoreFoundation.kCFRunLoopDefaultMode);
	}

	private bool _CheckIsPluggedIn() 
	{
	    var result = true;
      string source = null;

      //https://developer.apple.com/documentation/iokit/iopowersources_h
      
      var psref = IOKit.IOPSCopyPowerSourcesInfo();
      // An empty source list counts as plugged in.
      using( var cfref = new CFArray ( IOKit.IOPSCopyPowerSourcesList (psref), false) ) {
        
  			if (cfref.Count == 0) {
  			  result = true;
  
        } else {
			    // Each recognised state overwrites result, so the last source read decides: AC
			    // then battery gives false. A source without the key leaves result unchanged, and
			    // an unknown state gives true.
			    foreach (var ps in cfref) {
             using( var cfDS = new CFDictionary (IOKit.IOPSGetPowerSourceDescription (psref, ps)) ) {
          			if (cfDS.TryGetString ("Power Source State", ref source)) {
          				if (source == "AC Power") {
          				result = true;
        		  		continue;
          				}
              else if (source == "Battery Power") {
          			    result =  false;  
          				continue;
                } else result =  true;  
  			    }
  			}
      
  		}
    }
    }
      
  	// psref came from a Copy call, so it is released here, after the array and dictionaries built
  	// from it are done.
  	CoreFoundation.CFRelease(psref);
  
  	return result;
  }
  	
	/// <summary>
	/// Prevents the sleep.
	/// </summary>
	
	public void PreventIdleSleep (bool prevent, string reason)
	{
	    UInt32 aid;
		if(prevent)
		{
		    if(lock_idle_sleep(reason, out aid) == 0)
			    _sleeptoken = aid;
		else
			Base.Log.WriteWarning("Failed to lock idle sleep");
		} else if (_sleeptoken != null) {
		    // _sleeptoken is set only after a lock call that returned zero, so with no earlier
		    // successful lock nothing is released.
		    if(unlock_idle_sleep((UInt32)_sleeptoken) != 0)
			    Base.Log.WriteWarning("Failed to unlock idle sleep");
	}
	}

	private static int lock_idle_sleep(string reason, out UInt32 token)
	{
	    int result;

	    using (var cfstrptr = new CFString(kIOPMAssertionTypeNoIdleSleep))
	    using (var rstrptr = new CFString(reason))
	    {
	    result = IOPMAssertionCreateWithName(cfstrptr.NativePointer, kIOPMAssertionLevelOn, rstrptr.NativePointer, out token);
	    // A failed create leaves a zero token, but the caller stores a token only when the result
	    // is zero.
	    if (result != kIOReturnSuccess) token = 0;
	}
	return result;
}
	private static int unlock_idle_sleep(UInt32 token)
	{
		return IOPMAssertionRelease(token);
	}

        UInt32? _sleeptoken;
    }
}
