/*
 * Holds one graphics adapter's description, video mode, driver version and memory size as reported
 * by the platform layer, and turns them into a JSON dictionary.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex
{
	public class GpuInfo
	{
		public String Description;
		public String VideoMode;
		public String DriverVersion;
		public Int64? AdapterRam;

        /// <summary>
        /// Null fields are left out. Adapter memory becomes text with a spaced unit, e.g. 2048
        /// gives "2048 MB".
        /// </summary>
        public Base.JDictionary ToJSON()
        {
			var r = new Base.JDictionary();
			if(Description != null) { r["description"] = Description; }
			if(VideoMode != null) { r["video_mode"] = VideoMode; }
			if(DriverVersion != null) { r["driver_version"] = DriverVersion; }
			if(AdapterRam.HasValue) { r["adapter_ram"] = AdapterRam.Value + " MB"; }
            return r;
        }

        public static List<GpuInfo> GetGpuInfos()
        {
            var infos = new List<GpuInfo>();

            try
            {
                PlatformToolsAccess.MachineInfo.AddGpuInfos(infos);
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("While querying cpu info: " + ex.ToString());
            }

            return infos;
        }
	}
}
