using System;
using System.Runtime.InteropServices;

namespace OSXUtils
{
    /// <summary>
    /// Helper methods related to Application Services and the user experience of the application. More Info <see href="https://help.apple.com/assistant/mac/?lang=en&cc=us#/apd412c3e19fc">Apple Docs</see>
    /// </summary>
    public static class ApplicationHelper
    {
	/// <summary>A callback into Zalsabex.Application, to be called when Main thread pokes us.</summary>
	/// <param name="uipost_cb">Callback Callback into managed code.</param>
	public static void InstallMainThreadPoster(Action<Action> uipost_cb)
	{
	    // "Dear Mr. Compiler, I swear I'll call the right overload of this, but you keep complaining."
	    Zalsabex.MainThreadPoster.Install(uipost_cb);
	}

	/// <summary>Called from Zalsabex.Application callback,
	/// so that the Application callback can post items back to the main thread.</summary>
	/// <param name="cb">Cb Object to run when the main thread has capacity</param>
	public static void PostToMainThread(Action cb)
	{
	    Zalsabex.MainThreadPoster.Post(cb);
	}

	/// <summary>Gets or sets a value indicating whether this instance launch at login.</summary>
	/// <value><c>true</c> if launch at login; otherwise, <c>false</c>.</value>
	public static bool LaunchAtLogin
	{
	    get
	    {
		IntPtr file_list_ref = IntPtr.Zero;
		IntPtr item_ref = IntPtr.Zero;
		IntPtr this_app = IntPtr.Zero;

		try
		{
		    // Get the App's URL.
		    this_app = CoreFoundation.CFBundleCopyBundleURL(CoreFoundation.CFBundleGetMainBundle());

		    // Create a reference to the shared file list.
		    file_list_ref = ApplicationServices.LSSharedFileListCreate(IntPtr.Zero, ApplicationServices.kLSSharedFileListSessionLoginItems, IntPtr.Zero);
		    // The snapshot is a copied array and is wrapped without retaining, so disposing the
		    // CFArray gives the one release it needs.
		    uint seed; using(var items = new CFArray(ApplicationServices.LSSharedFileListCopySnapshot(file_list_ref, out seed), false))
		    {
			foreach(IntPtr item in items)
			{
			    IntPtr url_ref;
			    // Only items that resolve successfully, meaning status 0, are compared, and the
			    // match is made by URL equality with this bundle's URL.
			    if(ApplicationServices.LSSharedFileListItemResolve(item, 3u, out url_ref, IntPtr.Zero) == 0 && 
			       CoreFoundation.CFEqual(this_app, url_ref))
			    {
				// We found our bundle!
				return true;
			    }
			}
		    }
		}
		finally
		{
		    // Both references come from Copy or Create calls, so this method owns them and must
		    // release them on every path, including an early return.
		    CoreFoundation.CFRelease(this_app);
		    CoreFoundation.CFRelease(file_list_ref);
		    if (item_ref != IntPtr.Zero) CoreFoundation.CFRelease(item_ref);
		}
		return false;
	    }
	    set
	    {
		IntPtr file_list_ref = IntPtr.Zero;
		IntPtr item_ref = IntPtr.Zero;
		IntPtr this_app = IntPtr.Zero;

		try
		{
		    // Get the App's URL.
		    this_app = CoreFoundation.CFBundleCopyBundleURL(CoreFoundation.CFBundleGetMainBundle());
	
		    // Create a reference to the shared file list.
		    file_list_ref = ApplicationServices.LSSharedFileListCreate(IntPtr.Zero, ApplicationServices.kLSSharedFileListSessionLoginItems, IntPtr.Zero);

		    if (value == true)
		    {
			// On a true value the item is appended without first checking whether it is already
			// present.
			item_ref = ApplicationServices.LSSharedFileListInsertItemURL(
			    file_list_ref,
			    ApplicationServices.kLSSharedFileListItemLast, IntPtr.Zero, IntPtr.Zero,
			    this_app, IntPtr.Zero, IntPtr.Zero);
			return;
		    }

		    uint seed; using(var items = new CFArray(ApplicationServices.LSSharedFileListCopySnapshot(file_list_ref, out seed), false))
		    {
			foreach(IntPtr item in items)
			{
			    IntPtr url_ref;
			    // Every entry that matches is removed, so duplicate login items for this bundle
			    // are all cleared.
			    if(ApplicationServices.LSSharedFileListItemResolve(item, 3u, out url_ref, IntPtr.Zero) == 0 &&
			       CoreFoundation.CFEqual(this_app, url_ref))
			    {
				// We found our bundle!
				ApplicationServices.LSSharedFileListItemRemove(file_list_ref, item);
			    }
			}
		    }
		}
		finally
		{
		    CoreFoundation.CFRelease(this_app);
		    CoreFoundation.CFRelease(file_list_ref);
		    if (item_ref != IntPtr.Zero) CoreFoundation.CFRelease(item_ref);
		}
	    }
	}


	/// <summary>
	/// Was the current application launched at login.
	/// </summary>
	/// <value><c>true</c> if this instance was launched at login; otherwise, <c>false</c>.</value>
	public static bool WasLaunchedAtLogin
	{
	    get
	    {
		// The app counts as launched at login when the process that launched it has the
		// loginwindow bundle identifier.
		return _GetParentProcessIdentifier() == "com.apple.loginwindow";
	    }
	}

	static string _GetParentProcessIdentifier()
	{
	    ApplicationServices.ProcessSerialNumber current_psn;
	    if (ApplicationServices.GetCurrentProcess(out current_psn) == 0)
	    {
		var info = new ApplicationServices.ProcessInfoRec();
		// processInfoLength must be set to the struct size before the call, because the API reads
		// it to know how much it may fill in.
		info.processInfoLength = (uint) Marshal.SizeOf(info);
		if (ApplicationServices.GetProcessInformation(ref current_psn, ref info) == 0)
		{
		    ApplicationServices.ProcessSerialNumber psn = info.processLauncher;

		    IntPtr process_info_dict = IntPtr.Zero;
		    try
		    {
			// UInt32.MaxValue asks for every available info key.
			process_info_dict = ApplicationServices.ProcessInformationCopyDictionary(ref psn, UInt32.MaxValue);

			if(process_info_dict != IntPtr.Zero)
			{
			    var bundle_id_ptr = CoreFoundation.CFDictionaryGetValue(process_info_dict, CoreFoundation.kCFBundleIdentifierKey);
			    if(bundle_id_ptr != IntPtr.Zero)
			    {
				// The dictionary owns the value from CFDictionaryGetValue, so the CFString wrapper
				// retains it and its Dispose then balances that retain.
				using(var bundle_id_cfstr = new CFString(bundle_id_ptr))
				    return bundle_id_cfstr.ToString();
			    }
			}
		    }
		    finally
		    {
			if (process_info_dict != IntPtr.Zero)
			    CoreFoundation.CFRelease(process_info_dict);
		    }
		}
	    }
	    // A null return covers every failure, so WasLaunchedAtLogin then reports false.
	    return null;
	}

    }
}
