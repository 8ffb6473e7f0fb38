/*
 * Reports total RAM in bytes from the platform layer. If that call throws, the exception is logged
 * and 0 is returned instead.
 */
using System;

using Zalsabex;

namespace Zalsabex
{
	public class MachineInfo
    {
	    public static long TotalRAMBytes
	    {
	        get
	        {
	            try
	            {
                    return PlatformToolsAccess.MachineInfo.TotalRamBytes;
	            }
	            catch (Exception ex)
	            {
	                Base.Log.WriteError("While querying RAM: " + ex.ToString());
	            }
	            return 0;
            }
        }
    }
}
