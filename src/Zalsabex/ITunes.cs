/*
 * Finds the iTunes library XML export and pulls out the local file paths it lists, passing
 * platform-specific lookups to CalriRioAccess.Itunes.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Zalsabex {

	public static class ITunes {
		public static string GetStandardITunesLibraryPath() => CalriRioAccess.Itunes.GetStandardITunesLibraryPath();
		public static bool IsITunesInstalled() => CalriRioAccess.Itunes.IsITunesInstalled();
		
		/// <summary>
		/// Returns the iTunes*.xml file with the latest write time, or null if the directory is
		/// missing or nothing matches; each alias is resolved first, and the time is taken from its
		/// target.
		/// </summary>
		public static string GetITunesXmlPath(string basedir) {
			if (!Directory.Exists(basedir))
				return null;

			string found=null;
			var found_time=0L;
			foreach (var path in Directory.GetFiles(basedir, "iTunes*.xml")) {
				var rpath=CalriRioAccess.Itunes.ResolveAlias(path);
				var t=new FileInfo(rpath).LastWriteTimeUtc.Ticks;
				if (t>found_time) {
					found_time=t;
					found=rpath;
				}
			}
			return found;
		}

		public static string GetITunesXmlPath() {
			var basedir=GetStandardITunesLibraryPath();
			if (basedir==null) return null;
			return GetITunesXmlPath(basedir);
		}

		public static IEnumerable<string> GetPathsFromITunesXml(string xmlpath) {
			using (var xmlfile=new StreamReader(xmlpath)) {
				string line;
				while (null!=(line=xmlfile.ReadLine())) {
					var ofs=line.IndexOf("<string>file://", System.StringComparison.Ordinal);
					if (ofs==-1) continue;
					var endofs=line.IndexOf("</string>", ofs, System.StringComparison.Ordinal);
					if (endofs==-1) continue;
					ofs+="<string>file://".Length;
					yield return HttpUtility.UrlDecode(line.Substring(ofs, endofs-ofs));
				}
			}
		}

	}
}
