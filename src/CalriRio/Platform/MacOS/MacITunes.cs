using System;
using System.IO;
using System.Runtime.InteropServices;
using Zalsabex.Platform.Abstractions;
using CalriRio.Platform.Shared;

namespace CalriRio.Platform.MacOS
{
	/// <summary>
	/// Mac-specific iTunes helper.
	/// </summary>
	public sealed class MacITunes : MusicFolderITunesBase
	{
		/// <summary>
		/// Determines whether iTunes is installed on this system.
		/// </summary>
		/// <returns><c>true</c> if this instance is installed; otherwise, <c>false</c>.</returns>
	    public override bool IsITunesInstalled()
	    {
		    // iTunes counts as installed only when Launch Services resolves its bundle identifier
		    // to a path; any lookup failure reads as not installed.
		    return LaunchServices.GetPathForAppBundle("com.apple.iTunes") != null;
	    }

		/// <summary>
		/// Resolves the alias and returns truepath for the given file path
		/// </summary>
		/// <param name="file">Alias File.</param>
		public override string ResolveAlias(string file)
		{
			return OSXUtils.PathTools.ResolveAlias(file);
		}
    
		private static class LaunchServices
		{
			const string LibraryPath = "/System/Library/Frameworks/ApplicationServices.framework/Versions/Current/ApplicationServices";

			// This method uses LSFindApplicationForInfo to find an app by its bundleid.
			[DllImport(LibraryPath, CharSet = CharSet.Unicode)]
			static extern int LSFindApplicationForInfo(IntPtr inCreator, IntPtr inBundleID, IntPtr inName, IntPtr outAppRef, out IntPtr outAppURL);

			/// <summary>
			/// Returns the POSIX path of the app bundle, or null when Launch Services reports a
			/// nonzero status.
			/// </summary>
			public static string GetPathForAppBundle(string bundleidentifier) {
				IntPtr outAppURL;
				int result;

				// The bundle identifier string only has to live for the lookup call, so it is
				// released before the result is checked.
				using (var bundlestr = new OSXUtils.CFString(bundleidentifier)) {
					result = LSFindApplicationForInfo(IntPtr.Zero, bundlestr.NativePointer, IntPtr.Zero, IntPtr.Zero, out outAppURL);
				}
				
				// If there's no app or some other problem.
				if (result != 0) return null;

				// Convert the URL reference to a CFString reference.
				using (var cfstrptr = new OSXUtils.CFString(OSXUtils.CoreFoundation.CFURLCopyFileSystemPath(outAppURL, OSXUtils.CoreFoundation.CFURLPathStyle.CFURLPOSIXPathStyle), false))
					return cfstrptr.ToString();
			}
		}
	}
}
