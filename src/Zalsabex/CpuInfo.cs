/*
 * Holds one processor's description and optional figures as filled in by the platform layer, and
 * turns them into a JSON dictionary for reports.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex
{
	public class CpuInfo
	{
		public String Description;
		public Int64? MaxClockSpeed;
		public Int64? NumberOfCores;
		public Int64? NumberOfLogicalProcessors;
		public Boolean? Is64Bit;

        /// <summary>
        /// Only fields that have values are written, so an empty dictionary means nothing was
        /// known. Clock speed becomes text, e.g. 3200 gives "3200MHz".
        /// </summary>
        public Base.JDictionary ToJSON()
        {
			var r = new Base.JDictionary();
			if(Description != null) { r["description"] = Description; }
			if(MaxClockSpeed.HasValue) { r["max_clock_speed"] = MaxClockSpeed.Value + "MHz"; }
			if(NumberOfLogicalProcessors.HasValue) { r["number_of_logical_processors"] = NumberOfLogicalProcessors.Value; }
			if(NumberOfCores.HasValue) { r["number_of_cores"] = NumberOfCores.Value; }
			if(Is64Bit.HasValue) { r["is_64_bit"] = Is64Bit.Value; }
            return r;
        }

        public static List<CpuInfo> GetCpuInfos()
        {
            var infos = new List<CpuInfo>();

            // If the platform layer throws, the error is logged and the method returns whatever
            // entries were added before the failure, possibly none.
            try
            {
                PlatformToolsAccess.MachineInfo.AddCpuInfos(infos);
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("While querying cpu info: " + ex.ToString());
            }

            return infos;
        }
	}
}
