/*
 * Describes one display's name, primary flag, position and size, as gathered by the platform
 * layer.
 */
using System.Collections.Generic;

namespace Zalsabex
{
	public class ScreenInfo
    {
		public string Name;
		public bool IsPrimary;
		public int X, Y;
        public int Width, Height;

		/// <summary>
		/// Every key is always written, even a null name, unlike the CPU and GPU records.
		/// </summary>
		public Base.JDictionary ToJSON()
		{
			var r = new Base.JDictionary();
			r.Add("name", Name);
			r.Add("is_primary", IsPrimary);
			r.Add("x", X);
			r.Add("y", Y);
			r.Add("w", Width);
			r.Add("h", Height);
			return r;
		}

		public static IList<ScreenInfo> GetScreenInfos()
		{
			var r = new List<ScreenInfo>();
			PlatformToolsAccess.MachineInfo.AddScreenInfos(r);
			return r;
		}
    }
}
