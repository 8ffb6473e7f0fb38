/*
 * Fills device-map dictionaries with the hw.model machine model and the current user's login name.
 * It also adds the GECOS full name when the password entry is found, and reports that GPUs are not
 * included.
 */
using Base;
using OSXUtils;
using Zalsabex;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacDeviceMapPlatform : IDeviceMapPlatform
    {
        public bool ReportsGpus => false;

        public void AddMachineInfo(JDictionary myinfo)
        {
            myinfo["machine_model"] = HardwareInfo.GetSysctlString("hw.model");
        }

        public void AddUser(JDictionary myinfo)
        {
            myinfo["user_name"] = Utils.UserName;
            Unix.Passwd pw = Unix.getpwuid(Unix.getuid());
            // If getpwuid finds no entry, user_full_name is left out instead of being set to null.
            if (pw != null)
                myinfo["user_full_name"] = pw.pw_gecos;
        }
    }
}
